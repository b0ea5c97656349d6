/*
 * Checks a web service for a newer program version than the number stored in the W_VersaoSoftware
 * setting and, when one exists, downloads and starts it. VerificaAtualizacao fills VersaoAtual and
 * opens FrmMensProg with this instance. Atualiza reuses that field, lets the download update it by
 * reference, writes the executable to disk and saves the new number before starting it.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;
using System.Net;

namespace PedEletronico
{
    /// <summary>
    /// Classe para realizar as atualizações
    /// </summary>
    public class Controle
    {
        private int VersaoAtual;
        //Verifica se existe alguma atualização.
        public bool VerificaAtualizacao()
        {
            try
            {
                AtuVersao.Atualizacao WebService = new AtuVersao.Atualizacao();
                ServicePointManager.Expect100Continue = false;
                // An empty setting becomes "0" and so version 0; any failure during the check
                // returns false instead of throwing.
                VersaoAtual = Convert.ToInt32("0" + Persistencia.BuscaConfig("W_VersaoSoftware"));
                if (WebService.VerificarAtualizacao(13, VersaoAtual))
                {
                    Geral.Messa.Show("Existe uma nova versão do sistema, apos a instalação abra novamente o sistema");

                    FrmMensProg Frm = new FrmMensProg(this, "Atualiza");
                    Frm.Mensagem = "Baixando Atualização ... ";
                    Frm.ShowDialog();
                    
                    return true;
                }
                else { return false; }
            }
            catch
            {
                return false;
            }

        }
        // Realiza a Atualização do sistema.
        public void Atualiza()
        {
            AtuVersao.Atualizacao WebService = new AtuVersao.Atualizacao();

            ServicePointManager.Expect100Continue = false;

            string NComp;
            // The service returns the file as Base64 text and updates VersaoAtual through ref.
            NComp = WebService.BaixarAtualizacao(13, ref VersaoAtual);
            if (File.Exists("C:\\TORVANIX\\Atualizacao.exe"))
            {
                File.Delete("C:\\TORVANIX\\Atualizacao.exe");
            }
            File.WriteAllBytes("C:\\TORVANIX\\Atualizacao.exe", Convert.FromBase64String(NComp)); ;
            // The new number is saved before the launch, so a later check compares against it even
            // if the start below fails.
            Persistencia.GravaConfig("W_VersaoSoftware", VersaoAtual.ToString());
            try
            {
                Process.Start("C:\\TORVANIX\\Atualizacao.exe");
            }
            catch
            {
                // If the file cannot be started directly, it is extracted into C:\TEMPDET by an
                // external extractor, waiting for extraction to end before Atualizador.exe is
                // started from there.
                Process p = new Process();
                p = Process.Start("cmd.exe", " /c c:\\TEMPDET\\winrar.exe x -y C:\\TORVANIX\\Atualizacao.exe C:\\TEMPDET");
                p.WaitForExit();
                Process.Start("C:\\TEMPDET\\Atualizador.exe");
            }

            
        }
    }
}
