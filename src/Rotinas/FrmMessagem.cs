using System;
using System.Drawing;
using System.Windows.Forms;

namespace PedEletronico.Rotinas
{
    /// <summary>
    /// Tipo da caixa: Informacao espera a resposta do usuário; Progress fica aberta, sem botão,
    /// enquanto o sistema trabalha, até Msg.Close.
    /// </summary>
    public enum TipoMensagem
    {
        Informacao,
        Progress
    }

    /// <summary>
    /// Botões da caixa: OK sozinho, ou Sim e Não.
    /// </summary>
    public enum Mensagem
    {
        OK,
        SimNao
    }

    /// <summary>
    /// Caixa de mensagem do sistema, aberta por Geral.Messa (classe Msg).
    /// </summary>
    public class FrmMessagem : Form
    {
        private byte Resposta = 0;

        public FrmMessagem(string Texto) : this(Texto, TipoMensagem.Informacao) { }

        public FrmMessagem(string Texto, TipoMensagem Tipo) : this(Texto, Tipo, Mensagem.OK) { }

        public FrmMessagem(string Texto, TipoMensagem Tipo, Mensagem Mensagem)
        {
            Text = "PedEletronico";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(420, 150);
            Controls.Add(new Label { Text = Texto, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
            if (Tipo == TipoMensagem.Progress)
            {
                // Sem botão: quem abriu continua trabalhando e fecha a caixa com Fechar.
                ControlBox = false;
                return;
            }
            FlowLayoutPanel Botoes = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40, FlowDirection = FlowDirection.RightToLeft };
            if (Mensagem == Mensagem.SimNao)
            {
                Botoes.Controls.Add(Botao("Não", 0));
                Botoes.Controls.Add(Botao("Sim", 1));
            }
            else
            {
                Botoes.Controls.Add(Botao("OK", 1));
            }
            Controls.Add(Botoes);
        }

        private Button Botao(string Texto, byte Valor)
        {
            Button Bt = new Button { Text = Texto };
            Bt.Click += (s, e) => { Resposta = Valor; Close(); };
            return Bt;
        }

        /// <summary>
        /// 1 para OK ou Sim; 0 para Não, para a caixa fechada sem resposta e para Progress.
        /// </summary>
        public byte Retorno()
        {
            return Resposta;
        }

        public void Fechar()
        {
            Close();
        }
    }
}
