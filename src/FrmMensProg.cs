/*
 * Runs one public, parameterless method of a given object on a background thread while a dialog
 * shows a message and reads the progress fields of Geral every 200 ms. The work starts only once
 * the form is Shown. When the method ends, the worker hands Concluir to the UI thread, which stops
 * the timer, shows any exception raised inside the method and closes the form.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace PedEletronico
{
    /// <summary>
    /// Executa um método público do objeto numa thread e mostra a mensagem, a fase atual e o
    /// progresso (Geral.FaseAtual, Geral.Atual de Geral.Total) até o método terminar.
    /// </summary>
    public class FrmMensProg : Form
    {
        private object Objeto;
        private string Metodo;
        private Exception Erro;
        private Label lblMensagem = new Label { Left = 12, Top = 12, Width = 396 };
        private Label lblFase = new Label { Left = 12, Top = 40, Width = 396 };
        private ProgressBar pgbProgresso = new ProgressBar { Left = 12, Top = 68, Width = 396 };
        private System.Windows.Forms.Timer tmrProgresso = new System.Windows.Forms.Timer { Interval = 200 };

        public string Mensagem
        {
            get { return lblMensagem.Text; }
            set { lblMensagem.Text = value; }
        }

        public FrmMensProg(object Objeto, string Metodo)
        {
            this.Objeto = Objeto;
            this.Metodo = Metodo;
            Text = "PedEletronico";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ControlBox = false;
            ClientSize = new Size(420, 100);
            Controls.AddRange(new Control[] { lblMensagem, lblFase, pgbProgresso });
            tmrProgresso.Tick += (s, e) => MostrarProgresso();
            Shown += (s, e) =>
            {
                tmrProgresso.Start();
                new Thread(Executar) { IsBackground = true }.Start();
            };
        }

        private void Executar()
        {
            try
            {
                // Invoke with null arguments needs a method without parameters. An exception
                // thrown inside it arrives wrapped in TargetInvocationException, so the inner one
                // is kept for Concluir.
                Objeto.GetType().GetMethod(Metodo).Invoke(Objeto, null);
            }
            catch (TargetInvocationException ex)
            {
                Erro = ex.InnerException;
            }
            // BeginInvoke runs Concluir on the UI thread, where its control and Close calls must
            // happen.
            BeginInvoke(new MethodInvoker(Concluir));
        }

        private void MostrarProgresso()
        {
            lblFase.Text = Geral.FaseAtual;
            // Maximum stays at least 1 and Value is clamped into 0..Maximum, since ProgressBar
            // rejects values outside its range. With Total 0 and Atual 5 the bar shows 1 of 1.
            pgbProgresso.Maximum = Math.Max(Geral.Total, 1);
            pgbProgresso.Value = Math.Max(0, Math.Min(Geral.Atual, pgbProgresso.Maximum));
        }

        private void Concluir()
        {
            tmrProgresso.Stop();
            if (Erro != null)
            {
                Geral.Messa.Show(Erro.Message);
            }
            Close();
        }
    }
}
