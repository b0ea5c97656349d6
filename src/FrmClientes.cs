/*
 * Window for keeping the list of client CNPJs. Text in the CNPJ box goes through
 * Geral.LimparCaracteres before each include or delete call on Persistencia. Each change that goes
 * through is followed by Carregar, which rebinds the grid from Persistencia.BuscaClientes.
 * Clicking a grid row copies its CNPJ into the box, so Excluir acts on the row last clicked or on
 * whatever was typed.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace PedEletronico
{
    /// <summary>
    /// Cadastro dos CNPJs do estabelecimento, que a atualização dos cadastros envia ao distribuidor.
    /// </summary>
    public class FrmClientes : Form
    {
        private TextBox txtCnpj = new TextBox { Left = 60, Top = 12, Width = 160 };
        private Button btnIncluir = new Button { Text = "Incluir", Left = 230, Top = 10, Width = 80 };
        private Button btnExcluir = new Button { Text = "Excluir", Left = 316, Top = 10, Width = 80 };
        private DataGridView dgvClientes = new DataGridView { Left = 12, Top = 44, Width = 660, Height = 300, ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect };

        public FrmClientes()
        {
            Name = "FrmClientes";
            Text = "Clientes";
            ClientSize = new System.Drawing.Size(684, 356);
            Controls.AddRange(new Control[] { new Label { Text = "CNPJ", Left = 12, Top = 15, Width = 44 }, txtCnpj, btnIncluir, btnExcluir, dgvClientes });
            btnIncluir.Click += btnIncluir_Click;
            btnExcluir.Click += btnExcluir_Click;
            // RowIndex is -1 for a header click, which has no row to read. The "CNPJ" cell name
            // comes from the anonymous type built in Carregar.
            dgvClientes.CellClick += (s, e) => { if (e.RowIndex >= 0) txtCnpj.Text = Convert.ToString(dgvClientes.Rows[e.RowIndex].Cells["CNPJ"].Value); };
            Load += (s, e) => Carregar();
        }

        private void btnIncluir_Click(object sender, EventArgs e)
        {
            // A result of "1" from GravaCNPJCliente is treated as a refusal: the box keeps its
            // text and the grid is not reloaded.
            if (Persistencia.GravaCNPJCliente(Geral.LimparCaracteres(txtCnpj.Text)) == "1")
            {
                Geral.Messa.Show("Informe o CNPJ do estabelecimento.");
                return;
            }
            txtCnpj.Text = "";
            Carregar();
        }

        private void btnExcluir_Click(object sender, EventArgs e)
        {
            Persistencia.ExcluirCliente(Geral.LimparCaracteres(txtCnpj.Text));
            txtCnpj.Text = "";
            Carregar();
        }

        private void Carregar()
        {
            dgvClientes.DataSource = Persistencia.BuscaClientes()
                .Select(c => new { Codigo = c.Codigo, Nome = c.RazSocial, CNPJ = c.Cnpj, Limite = c.Limite, Saldo = c.Saldo }).ToList();
        }
    }
}
