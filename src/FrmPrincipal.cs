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
            WindowState = FormWindowState.Maximized;
            MenuStrip Menu = new MenuStrip();
            MainMenuStrip = Menu;
            Controls.Add(Menu);
            Load += FrmPrincipal_Load;
        }

        private void FrmPrincipal_Load(object sender, EventArgs e)
        {
            Geral.FrmPrinc = this;
            Geral.VerificaAtualizacao();
            // Com uma versão nova instalada, o sistema fecha para ser aberto de novo.
            if (new Controle().VerificaAtualizacao())
            {
                Close();
            }
        }
    }
}
