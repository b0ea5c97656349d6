/*
 * Order entry screen built around Itens, the products of the order being assembled, keyed by
 * product code. Choosing a client refreshes the products through Geral and clears Itens. Category,
 * promotion and barcode choices all pass through Mostrar, which copies the quantities in Itens
 * onto the list shown. Edits in the quantity column flow back into Itens. Gravar turns Itens into
 * a Pedido, either new or replacing the one Geral.NumPed names. The lower grids list stored
 * orders, and the selected row drives Alterar, Excluir, Enviar and Retorno.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PedEletronico.Rotinas;
using PedEletronico.TordeRa;

namespace PedEletronico
{
    /// <summary>
    /// Tela de pedidos: escolhe o cliente e os produtos (por categoria, promoção ou código de
    /// barras), grava, altera e exclui os pedidos, envia-os ao distribuidor e busca o retorno.
    /// </summary>
    public class FrmPedidos : Form
    {
        private ComboBox cboCliente = new ComboBox { Left = 70, Top = 12, Width = 260, DropDownStyle = ComboBoxStyle.DropDownList };
        private ComboBox cboRamo = new ComboBox { Left = 410, Top = 12, Width = 170, DropDownStyle = ComboBoxStyle.DropDownList };
        private ComboBox cboPromocao = new ComboBox { Left = 660, Top = 12, Width = 90, DropDownStyle = ComboBoxStyle.DropDownList };
        private TextBox txtEan = new TextBox { Left = 840, Top = 12, Width = 148 };
        private DataGridView dgvProdutos = new DataGridView { Left = 12, Top = 44, Width = 976, Height = 270, AutoGenerateColumns = false, AllowUserToAddRows = false };
        private Label lblPromocoes = new Label { Left = 12, Top = 320, Width = 976 };
        private Button btnGravar = new Button { Text = "Gravar", Left = 12, Top = 344, Width = 90 };
        private Button btnAlterar = new Button { Text = "Alterar", Left = 108, Top = 344, Width = 90 };
        private Button btnExcluir = new Button { Text = "Excluir", Left = 204, Top = 344, Width = 90 };
        private Button btnEnviar = new Button { Text = "Enviar", Left = 300, Top = 344, Width = 90 };
        private Button btnRetorno = new Button { Text = "Retorno", Left = 396, Top = 344, Width = 90 };
        private DataGridView dgvPedidos = new DataGridView { Left = 12, Top = 378, Width = 480, Height = 250, ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false };
        private DataGridView dgvItens = new DataGridView { Left = 500, Top = 378, Width = 488, Height = 250, ReadOnly = true, AllowUserToAddRows = false };
        // Produtos do pedido em montagem, pelo código. Geral.NumPed é o número do pedido em alteração.
        private Dictionary<string, ProdPedido> Itens = new Dictionary<string, ProdPedido>();
        /// <summary>
        /// Stored orders in the same order as the rows of dgvPedidos, so PedidoAtual can index this
        /// list by row position.
        /// </summary>
        private List<Pedido> Pedidos = new List<Pedido>();

        public FrmPedidos()
        {
            Name = "FrmPedidos";
            Text = "Pedidos";
            ClientSize = new Size(1000, 640);
            dgvProdutos.Columns.Add(new DataGridViewImageColumn { DataPropertyName = "Imagem", HeaderText = "", Width = 28 });
            dgvProdutos.Columns.AddRange(Coluna("Descricao", "Descrição", 380), Coluna("Un", "Un", 120), Coluna("Valor", "Preço", 90),
                                         Coluna("PVenda2", "Líquido", 90), Coluna("Estoque", "Estoque", 80), Coluna("Quantidade", "Quantidade", 90));
            // Columns 3 and 4 are Preço and Líquido, counting the image column as 0. Both show two
            // decimals.
            dgvProdutos.Columns[3].DefaultCellStyle.Format = dgvProdutos.Columns[4].DefaultCellStyle.Format = "N2";
            Controls.AddRange(new Control[] { new Label { Text = "Cliente", Left = 12, Top = 15, Width = 56 }, cboCliente,
                                              new Label { Text = "Categoria", Left = 340, Top = 15, Width = 68 }, cboRamo,
                                              new Label { Text = "Promoção", Left = 590, Top = 15, Width = 68 }, cboPromocao,
                                              new Label { Text = "Cód. barras", Left = 758, Top = 15, Width = 80 }, txtEan,
                                              dgvProdutos, lblPromocoes, btnGravar, btnAlterar, btnExcluir, btnEnviar, btnRetorno, dgvPedidos, dgvItens });
            cboCliente.SelectedIndexChanged += cboCliente_SelectedIndexChanged;
            cboRamo.SelectionChangeCommitted += cboRamo_SelectionChangeCommitted;
            cboPromocao.SelectionChangeCommitted += cboPromocao_SelectionChangeCommitted;
            txtEan.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) BuscarEan(); };
            dgvProdutos.CellValueChanged += dgvProdutos_CellValueChanged;
            dgvProdutos.SelectionChanged += dgvProdutos_SelectionChanged;
            dgvPedidos.SelectionChanged += (s, e) => MostrarItens();
            btnGravar.Click += btnGravar_Click;
            btnAlterar.Click += btnAlterar_Click;
            btnExcluir.Click += (s, e) => { if (PedidoAtual() != null) { Persistencia.RemoverPedido(PedidoAtual()); CarregarPedidos(); } };
            btnEnviar.Click += btnEnviar_Click;
            btnRetorno.Click += btnRetorno_Click;
            Load += FrmPedidos_Load;
        }

        private static DataGridViewTextBoxColumn Coluna(string Propriedade, string Titulo, int Largura)
        {
            // Only Quantidade can be edited, which is why the grid itself is not ReadOnly.
            return new DataGridViewTextBoxColumn { DataPropertyName = Propriedade, HeaderText = Titulo, Width = Largura, ReadOnly = Propriedade != "Quantidade" };
        }

        private void FrmPedidos_Load(object sender, EventArgs e)
        {
            cboRamo.DisplayMember = "Ramo_prod";
            cboRamo.DataSource = Persistencia.BuscarRamo();
            // The "%" entry goes first and is recognised by that literal in
            // cboPromocao_SelectionChangeCommitted.
            cboPromocao.Items.Add("%");
            cboPromocao.Items.AddRange(Persistencia.BuscarPromocoes().Select(p => (object)p.CodPromocao).ToArray());
            cboCliente.DisplayMember = "RazSocial";
            cboCliente.DataSource = Persistencia.BuscaClientes();
            CarregarPedidos();
        }

        private void cboCliente_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Changing the client drops the order being assembled and leaves edit mode, so a later
            // Gravar creates a new order.
            Itens.Clear();
            Geral.NumPed = 0;
            Geral.AtualizarProdutos(cboCliente.SelectedItem as Cliente, 0);
            Mostrar(Geral.Produtos);
        }

        private void cboRamo_SelectionChangeCommitted(object sender, EventArgs e)
        {
            string Ramo = Convert.ToString(((DataRowView)cboRamo.SelectedItem)[0]);
            Mostrar(Ramo == "TODOS" ? Geral.Produtos : Geral.Produtos.Where(p => p.Ramo == Ramo));
        }

        private void cboPromocao_SelectionChangeCommitted(object sender, EventArgs e)
        {
            string Codigo = Convert.ToString(cboPromocao.SelectedItem);
            // For "%", the codes already in the order go along joined by commas, such as
            // "12,40,7". Any other choice loads the products of that one promotion.
            Mostrar(Codigo == "%" ? Persistencia.BuscarMelhorProdutosProm("%", string.Join(",", Itens.Keys)) : Persistencia.BuscarProdutosProm(Codigo));
        }

        /// <summary>
        /// Mostra os produtos com as quantidades já informadas no pedido.
        /// </summary>
        private void Mostrar(IEnumerable<ProdPedido> Lista)
        {
            // The list is materialized so the quantities set below land on the same objects bound
            // to the grid. Products not in Itens get 0, which clears counts left from earlier
            // views.
            List<ProdPedido> Produtos = Lista.ToList();
            foreach (ProdPedido P in Produtos)
                P.Quantidade = Itens.ContainsKey(P.Codigo) ? Itens[P.Codigo].Quantidade : 0;
            dgvProdutos.DataSource = Produtos;
        }

        private void BuscarEan()
        {
            ProdPedido Achado = Persistencia.BuscarProduto(txtEan.Text);
            // A result whose Codigo is null is treated as a barcode that was not found.
            if (Achado.Codigo == null)
            {
                Geral.Messa.Show("Produto não encontrado.");
                return;
            }
            // The object already in Itens is reused first, then the one in Geral.Produtos, then
            // the search result, so the count shows up wherever that object is displayed. Scanning
            // the same code twice gives a quantity of 2.
            ProdPedido P = Itens.ContainsKey(Achado.Codigo) ? Itens[Achado.Codigo] : Geral.Produtos.Find(p => p.Codigo == Achado.Codigo) ?? Achado;
            P.Quantidade++;
            Itens[P.Codigo] = P;
            txtEan.Text = "";
            // Redisplays the current list with the new quantity. Mostrar binds the grid to a
            // List<ProdPedido>, which this cast expects.
            Mostrar((List<ProdPedido>)dgvProdutos.DataSource);
        }

        private void dgvProdutos_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0)
                return;
            ProdPedido P = (ProdPedido)dgvProdutos.Rows[e.RowIndex].DataBoundItem;
            // The bound object already holds the edited quantity. A positive value adds the
            // product to Itens or refreshes it there, and zero or less removes it from the order.
            if (P.Quantidade > 0)
                Itens[P.Codigo] = P;
            else
                Itens.Remove(P.Codigo);
        }

        private void dgvProdutos_SelectionChanged(object sender, EventArgs e)
        {
            ProdPedido P = dgvProdutos.CurrentRow == null ? null : dgvProdutos.CurrentRow.DataBoundItem as ProdPedido;
            if (P != null)
                lblPromocoes.Text = string.Join("   ", Persistencia.BuscarPromocao(Convert.ToInt32(P.Codigo))
                    .Select(p => "Promoção " + p.CodPromocao + ": " + p.Desconto + "% até " + p.DataFim.ToString("dd/MM/yyyy")));
        }

        private void btnGravar_Click(object sender, EventArgs e)
        {
            Cliente Cli = cboCliente.SelectedItem as Cliente;
            if (Cli == null || Itens.Count == 0)
            {
                Geral.Messa.Show("Escolha o cliente e informe a quantidade dos produtos.");
                return;
            }
            Pedido Ped = new Pedido();
            // An order in edit mode keeps its number; a new order takes the next number from
            // Persistencia.GetProxPedido.
            Ped.Numero = Geral.NumPed > 0 ? Geral.NumPed : Persistencia.GetProxPedido();
            Ped.CodCliente = Cli.Codigo;
            // The leading "0" lets an empty CNPJ convert to 0.
            Ped.CnpjCliente = Convert.ToUInt64("0" + Cli.Cnpj);
            Ped.TipoPreco = Cli.TipoPrc;
            // The total uses PVenda2. For example, 3 units at 2.50 plus 1 at 10.00 give 17.50,
            // while each item carries Valor and Desconto separately.
            Ped.ValorTotal = Itens.Values.Sum(p => p.PVenda2 * p.Quantidade);
            Ped.Itens = Itens.Values.Select(p => new Produto { CodProdCliente = p.Codigo, Ean = p.Ean, Quantidade = p.Quantidade, Descricao = p.Descricao,
                                                               Valor = p.Valor, Desconto = p.Desconto, Promocao = p.Promocao, Motivo = "00" }).ToArray();
            if (Geral.NumPed > 0)
                Persistencia.AlterarPedido(Ped);
            else
                Persistencia.GravarPedido(Ped);
            // Reusing the client handler empties Itens, leaves edit mode and redisplays the
            // products with zero quantities.
            cboCliente_SelectedIndexChanged(sender, e);
            CarregarPedidos();
        }

        private Pedido PedidoAtual()
        {
            // Relies on the rows matching the order of Pedidos, which CarregarPedidos keeps by
            // binding the grid to a projection of that list.
            return dgvPedidos.CurrentRow == null ? null : Pedidos[dgvPedidos.CurrentRow.Index];
        }

        private void CarregarPedidos()
        {
            Pedidos = Persistencia.BuscarPedidos();
            // Pedidos is replaced before rebinding, since a selection change on the grid reads
            // Pedidos through PedidoAtual.
            dgvPedidos.DataSource = Pedidos.Select(p => new { Numero = p.Numero, Data = p.DataGerPedido, Cliente = p.CodCliente, Valor = p.ValorTotal, Enviado = p.StatusPed, Retorno = p.StatusRet }).ToList();
            MostrarItens();
        }

        private void MostrarItens()
        {
            Pedido Ped = PedidoAtual();
            dgvItens.DataSource = Ped == null ? null : Ped.Itens.Select(i => new { Produto = i.CodProdCliente, Descricao = i.Descricao, Pedida = i.Quantidade, Atendida = i.QuantAtendida, Motivo = i.Motivo }).ToList();
        }

        private void btnAlterar_Click(object sender, EventArgs e)
        {
            Pedido Ped = PedidoAtual();
            if (Ped == null)
                return;
            // Selecting the order's client can raise SelectedIndexChanged, which clears Itens and
            // NumPed. That is why the items and the number are restored only after this line.
            cboCliente.SelectedItem = ((List<Cliente>)cboCliente.DataSource).Find(c => c.Codigo == Ped.CodCliente);
            Itens.Clear();
            foreach (Produto Item in Ped.Itens)
            {
                ProdPedido P = Geral.Produtos.Find(p => p.Codigo == Item.CodProdCliente);
                // Products missing from the client's current product list are left out of the
                // edited order.
                if (P == null)
                    continue;
                P.Quantidade = Item.Quantidade;
                P.Promocao = Item.Promocao;
                Itens[P.Codigo] = P;
            }
            // Setting NumPed puts the screen in edit mode, so the next Gravar calls AlterarPedido
            // with this number.
            Geral.NumPed = Ped.Numero;
            Mostrar(Geral.Produtos);
        }

        /// <summary>
        /// Mostra a mensagem de espera enquanto fala com o distribuidor; uma falha vira mensagem.
        /// </summary>
        private bool Aguardar(string Texto, Action Acao)
        {
            string Erro = null;
            Geral.Messa.Show(Texto, TipoMensagem.Progress);
            Application.DoEvents(); // a caixa aparece antes de a tela esperar o distribuidor
            try
            {
                // An exception from the action becomes its message and is shown only after the
                // progress box closes. The result tells the caller whether to continue.
                Acao();
            }
            catch (Exception ex)
            {
                Erro = ex.Message;
            }
            Geral.Messa.Close();
            if (Erro != null)
                Geral.Messa.Show(Erro);
            return Erro == null;
        }

        private void btnEnviar_Click(object sender, EventArgs e)
        {
            Pedido Ped = PedidoAtual();
            int Retorno = 0;
            // The short-circuit skips the send when no order is selected. MontarPedido may replace
            // Ped through ref, and its numeric result is kept in Retorno.
            if (Ped == null || !Aguardar("Enviando o pedido " + Ped.Numero + " ...", () => Retorno = new Faturamento().MontarPedido(ref Ped)))
                return;
            // An empty description is taken as success. Any other text is shown, and the order's
            // status is left unchanged.
            string Erro = Geral.RetornaDescErro(Retorno);
            if (Erro != "")
            {
                Geral.Messa.Show(Erro);
                return;
            }
            Persistencia.AlterarStatusPedido(Ped.Numero, 1);
            Geral.Messa.Show("Pedido " + Ped.Numero + " enviado.");
            CarregarPedidos();
        }

        private void btnRetorno_Click(object sender, EventArgs e)
        {
            Pedido Ped = PedidoAtual();
            if (Ped == null || !Aguardar("Buscando o retorno do pedido " + Ped.Numero + " ...", () => new Faturamento().BuscaRetorno(ref Ped)))
                return;
            // Saves the returned data, then the StatusRet of the Ped that BuscaRetorno may have
            // replaced through ref.
            Persistencia.GravarRetorno(Ped);
            Persistencia.AlterarStatusRetorno(Ped.Numero, Ped.StatusRet);
            CarregarPedidos();
        }
    }
}
