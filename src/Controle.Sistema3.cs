/*
 * Checks a remote update service for a version newer than the one stored in W_VersaoSoftware. When
 * one exists, it downloads the installer, records the new version and launches it.
 * VerificaAtualizacao fills VersaoAtual, which Atualiza sends and receives back by ref, so the
 * check must run first.
 */
using System;
using System.IO;
using System.ServiceModel.Channels;

namespace PedEletronico
{
    public class Controle
    {
        int VersaoAtual;

        public bool VerificaAtualizacao()
        {
            try
            {
                PedEletronico.AtuVersao.Atualizacao at = new AtuVersao.Atualizacao();
                System.Net.ServicePointManager.Expect100Continue = false;
                // The 0 prefix turns a missing setting into version 0, and 12 into 012, which
                // parses as 12.
                VersaoAtual = Convert.ToInt32("0" + Persistencia.BuscaConfig("W_VersaoSoftware"));
                if (at.VerificarAtualizacao(3, VersaoAtual))
                {
                    Geral.Messa.Show("Existe uma nova versão do sistema, apos a instalação abra novamente o sistema");
                    FrmMensProg frm = new FrmMensProg(this, "Atualiza");
                    frm.Mensagem = "Baixando Atualização ... ";
                    frm.ShowDialog();
                   
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                // Any failure, such as an unreachable service, reads as no update.
                return false;
            }
        }

        public void Atualiza()
        {
            
            PedEletronico.AtuVersao.Atualizacao at = new AtuVersao.Atualizacao();
            System.Net.ServicePointManager.Expect100Continue = false;
            string NComp = at.BaixarAtualizacao(3, ref VersaoAtual);
            if (File.Exists(@"C:\LORREMEX\Atualizacao.exe"))
                File.Delete(@"C:\LORREMEX\Atualizacao.exe");
            // The download arrives as Base64 and overwrites any earlier installer; the version is
            // saved before launch, so the next check compares against it.
            File.WriteAllBytes(@"C:\LORREMEX\Atualizacao.exe", Convert.FromBase64String(NComp));
            Persistencia.GravaConfig("W_VersaoSoftware", VersaoAtual.ToString());
            try
            {
                System.Diagnostics.Process.Start(@"C:\LORREMEX\Atualizacao.exe");
            }
            catch
            {
                // If the file cannot be started, it is extracted as an archive into a fixed temp
                // folder, and the extracted updater is started instead.
                System.Diagnostics.Process p = new System.Diagnostics.Process();
                p = System.Diagnostics.Process.Start("cmd.exe", " /c c:\\TEMPDET\\winrar.exe x -y C:\\LORREMEX\\Atualizacao.exe C:\\TEMPDET");
                p.WaitForExit();
                System.Diagnostics.Process.Start(@"C:\TEMPDET\Atualizador.exe");
            }

        }

    }
}
