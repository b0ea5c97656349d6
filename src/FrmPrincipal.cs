using System;
using System.Windows.Forms;

namespace PedEletronico
{
    /// <summary>
    /// Janela principal: abre as telas do sistema dentro dela.
    /// </summary>
    public class FrmPrincipal : Form
    {
        public FrmPrincipal()
        {
            Text = "PedEletronico";
            IsMdiContainer = true;
            Size = new System.Drawing.Size(1100, 720);
            WindowState = FormWindowState.Maximized;
            MenuStrip Menu = new MenuStrip();
            Menu.Items.Add("Clientes", null, (s, e) => Geral.AbrirForm("PedEletronico.FrmClientes", false, this));
            Menu.Items.Add("Pedidos", null, (s, e) => Geral.AbrirForm("PedEletronico.FrmPedidos", false, this));
            Menu.Items.Add("Atualizar cadastros", null, AtualizarCadastros_Click);
            MainMenuStrip = Menu;
            Controls.Add(Menu);
            Load += FrmPrincipal_Load;
        }

        private void FrmPrincipal_Load(object sender, EventArgs e)
        {
            Geral.FrmPrinc = this;
            Geral.VerificaAtualizacao();
            // Com uma versão nova instalada, o sistema fecha para ser aberto de novo, depois que
            // o Load termina (fechar dentro do Load derruba o Mono).
            if (new Controle().VerificaAtualizacao())
            {
                BeginInvoke(new MethodInvoker(Close));
            }
        }

        private void AtualizarCadastros_Click(object sender, EventArgs e)
        {
            Geral.IniciarFrmOpaca();
            FrmMensProg Frm = new FrmMensProg(new ClAtualizar(Geral.DirAtu), "Cadastros");
            Frm.Mensagem = "Atualizando os cadastros com o distribuidor ... ";
            Frm.ShowDialog();
            Geral.FecharFrmOpaca();
        }
    }
}
