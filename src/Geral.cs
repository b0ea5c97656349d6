/*
 * Holds program-wide state and helpers for a WinForms order app: the main form, progress counters,
 * the loaded product list and a shared message box wrapper. The form helpers keep one instance per
 * form type in TelasAbertas and record each form's starting size in SizeTelas. AnalisaControl
 * saves every control's starting geometry in its AccessibleName, and Frm_Resize later reads it
 * back to scale controls to the form's new size. For this to work, a form must pass through
 * AbrirForm before it is resized, and the close handler clears both dictionaries.
 * VerificaAtualizacao upgrades the local database schema step by step, using a version number
 * stored in config.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using PedEletronico.Rotinas;
using System.Data;
using System.Drawing.Imaging;
using PedEletronico.TordeRa;
using static PedEletronico.Strutura;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using PedEletronico.Properties;
using System.IO;
using System.Text;

namespace PedEletronico
{
    public static class Geral
    {
        public static Form FrmPrinc { get; set; }

        /// <summary>
        /// Stays null until IniciarFrmOpaca runs, and it is replaced on each call to it.
        /// </summary>
        private static Form FrmOpaca;

        public static int Total { get; set; }
        public static int Atual { get; set; }
        public static string FaseAtual { get; set; }
        /// <summary>
        /// One shared Msg, so Messa.Close acts on whichever message form this instance showed last.
        /// </summary>
        public static Msg Messa = new Msg();

        public static int NumPed { get; set; }

        /// <summary>
        /// AtualizarProdutos replaces this list as a whole, so references held from an earlier call
        /// keep the old list.
        /// </summary>
        public static List<PedEletronico.TordeRa.ProdPedido> Produtos = new List<PedEletronico.TordeRa.ProdPedido>();

        public static void IniciarFrmOpaca()
        {
            // Builds a black, 30% opaque, maximized form; the border is switched to None only
            // after Show has run.
            FrmOpaca = new Form();
            FrmOpaca.BackColor = System.Drawing.Color.Black;
            FrmOpaca.Opacity = 0.3;
            FrmOpaca.WindowState = FormWindowState.Maximized;
            FrmOpaca.FormBorderStyle = FormBorderStyle.FixedSingle;
            FrmOpaca.Show();
            FrmOpaca.FormBorderStyle = FormBorderStyle.None;
        }

        /// <summary>
        /// Codes 10, 11 and any code not listed fall through to the empty string, so callers get ""
        /// rather than an exception for an unknown code.
        /// </summary>
        public static string RetornaDescErro(int erro)
        {
            switch (erro)
            {
                case 1:

                    return "Problemas Cadastrais";


                case 2:

                    return "Falta de Limite de Crédito";



                case 3:

                    return "Não alcançou valor mínimo";


                case 9:

                    return "Cliente inválido";


                case 13:

                    return "Cliente bloqueado";

                case 51:

                    return "Pedido não processado por horário ultrapassado";
                case 12:

                    return "Pedido já enviado";
                case 10:

                    break;
                case 11:

                    break;
            }


            return "";
        }

        public static bool NaoFechar { get; set; }

        public static bool CliTO { get; set; }

        /// <summary>
        /// Call only after IniciarFrmOpaca; before that FrmOpaca is null.
        /// </summary>
        public static void FecharFrmOpaca()
        {
            FrmOpaca.Close();
        }

        /// <summary>
        /// Extension method that mutates matching items in place. Where is lazy, so the condition
        /// is tested on each item just before its action runs.
        /// </summary>
        public static void UpdateAll<T>(this IEnumerable<T> source, Func<T, bool> condition, Action<T> action)
        {
            var selectedList = source.Where(condition);
            foreach (var item in selectedList)
                action(item);
        }

        /// <summary>
        /// Keeps only the ASCII digits 0 to 9. Every other character hits default, where continue
        /// skips the Append. For example "12.345/0001-6" becomes "1234500016". A null texto throws
        /// on ToCharArray.
        /// </summary>
        public static string LimparCaracteres(string texto)
        {
            char[] nomeArray = texto.ToCharArray();


            System.Text.StringBuilder newNome = new System.Text.StringBuilder();
            for (int i = 0; i < nomeArray.Length; i++)
            {
                switch (Convert.ToString(nomeArray[i]))
                {
                    case "0":
                        break;

                    case "1":
                        break;

                    case "2":
                        break;

                    case "3":
                        break;

                    case "4":
                        break;

                    case "5":
                        break;

                    case "6":
                        break;

                    case "7":
                        break;

                    case "8":
                        break;

                    case "9":
                        break;

                    default:
                        continue;
                }
                newNome.Append(nomeArray[i]);
            }

            return newNome.ToString();
        }
        /// <summary>
        /// A null cli returns before the reload, so Produtos keeps its previous contents.
        /// </summary>
        public static void AtualizarProdutos(Cliente cli, int CodPlano)
        {
            if (cli == null)
                return;

            Produtos = Persistencia.BuscarProdutos();
            // The three stock ranges (>10, 1..10, <=0) are disjoint and cover every integer, so
            // each product gets exactly one image. For example, stock 10 gets Est3, 11 gets Est1
            // and 0 or below gets Est2.
            Produtos.UpdateAll(i => i.Estoque > 10, b => b.Imagem = Resources.Est1);
            Produtos.UpdateAll(i => (i.Estoque > 0) && (i.Estoque <= 10), b => b.Imagem = Resources.Est3);
            Produtos.UpdateAll(i => i.Estoque <= 0, b => b.Imagem = Resources.Est2);
        }
        /// <summary>
        /// Keyed by the name the form was opened with. SizeTelas is keyed by the text before the
        /// first comma of Form.ToString(), which is the form's full type name.
        /// </summary>
        private static Dictionary<string, Form> TelasAbertas = new Dictionary<string, Form>();
        public static Dictionary<string, Size> SizeTelas = new Dictionary<string, Size>();
        /// <summary>
        /// Dictionary.Remove on a missing key just returns false, so calling this for a name not
        /// present is harmless.
        /// </summary>
        public static void RemoveDictTela(string Nome)
        {
            TelasAbertas.Remove(Nome);
            SizeTelas.Remove(Nome);
        }
        public static string DirAtu { get; set; }
        /// <summary>
        /// The key is built from NamesPace and frm.Name, so it matches an entry only when that
        /// equals the type name used at opening. Close then raises FormClosed, whose handler
        /// removes by type name again.
        /// </summary>
        public static void FecharTela(Form frm, string NamesPace)
        {
            RemoveDictTela(NamesPace + "." + frm.Name);
            frm.Close();
            GC.Collect();
        }

        /// <summary>
        /// The key is the text before the first comma of Frm.ToString(), which is the type's full
        /// name. If that type is already open, the registered instance is focused and returned and
        /// the passed Frm is ignored. Otherwise the form is wired up and registered but not shown,
        /// so the caller must show it.
        /// </summary>
        public static Form AbrirForm(Form Frm)
        {

            string strNome = Frm.ToString().Substring(0, Frm.ToString().IndexOf(","));

            Form Tela = Frm;

            if (TelasAbertas.ContainsKey(strNome))
            {
                Tela = TelasAbertas[strNome];
                Tela.Focus();
            }
            else
            {
                // KeyPreview is set only on this overload; the string overloads leave it at the
                // form's own setting.
                Tela.KeyPreview = true;
                Tela.FormClosed += new FormClosedEventHandler(Frm_FormClosed);
                Tela.Resize += new EventHandler(Frm_Resize);
                // Geometry must be stored before the first Resize event, because ResizeControl
                // scales from these saved values.
                AnalisaControl(Tela.Controls);
                // Add throws ArgumentException if a size for this type is still recorded, for
                // example when a previous instance's entry was not removed.
                SizeTelas.Add(Tela.ToString().Substring(0, Tela.ToString().IndexOf(",")), Tela.Size);
                TelasAbertas.Add(strNome, Tela);
            }

            return Tela;
        }

        /// <summary>
        /// Type.GetType must resolve Nome; a null type makes CreateInstance throw. The close
        /// handler removes entries by the type's full name, so the TelasAbertas entry is cleared on
        /// close only when Nome is exactly that name.
        /// </summary>
        public static void AbrirForm(string Nome, bool Modal)
        {
            Form frm;
            if (TelasAbertas.ContainsKey(Nome))
            {
                frm = TelasAbertas[Nome];
                frm.Focus();
            }
            else
            {
                Type TipoForm = Type.GetType(Nome);
                frm = (Form)Activator.CreateInstance(TipoForm);
                frm.Resize += new EventHandler(Frm_Resize);
                frm.FormClosed += new FormClosedEventHandler(Frm_FormClosed);

                AnalisaControl(frm.Controls);
                SizeTelas.Add(frm.ToString().Substring(0, frm.ToString().IndexOf(",")), frm.Size);
                TelasAbertas.Add(Nome, frm);
                if (Modal)
                {
                    // ShowDialog blocks until the form closes, and by then Frm_FormClosed has
                    // already removed its entries.
                    frm.ShowDialog();
                }
                else
                {
                    frm.Show();
                }
            }
        }

        /// <summary>
        /// Recursively writes each control's starting geometry into AccessibleName as
        /// height;width;left;top;fontsize, for example "20;100;12;40;8.25", overwriting any
        /// existing value. The font size is formatted with the current culture, and ResizeControl
        /// parses it back with the same culture. Children are visited before the parent's
        /// DataGridView check.
        /// </summary>
        private static void AnalisaControl(Control.ControlCollection Controls)
        {
            DataGridViewCellStyle d = new DataGridViewCellStyle();
            foreach (Control Control in Controls)
            {
                Control.AccessibleName = Control.Size.Height + ";" + Control.Size.Width + ";" + Control.Left + ";" + Control.Top + ";" + Control.Font.Size;

                if (Control.Controls.Count > 0)
                {
                    AnalisaControl(Control.Controls);
                }

                if (Control is DataGridView)
                {
                    // One style object d is shared by every grid found in this call, giving all of
                    // them the same alternating row color.
                    d.BackColor = System.Drawing.Color.FromArgb(222, 235, 254);
                    ((DataGridView)Control).AlternatingRowsDefaultCellStyle = d;
                    ((DataGridView)Control).BackgroundColor = Color.White;
                }

            }

        }

        /// <summary>
        /// Reads the stored schema version once and runs every step numbered above it in order.
        /// Each step swallows SQL errors and then saves its own number, so a fresh database
        /// (version 0) runs all steps and ends at 25.
        /// </summary>
        public static void VerificaAtualizacao()
        {

            // Prefixing "0" makes an empty or null config value parse as 0, and "15" becomes
            // "015", which is 15.
            int iver = Convert.ToInt32("0" + Persistencia.BuscaConfig("W_Versao"));
            int iclientes = Convert.ToInt32("0" + Persistencia.ExecuteScalar("Select count(*) from Clientes"));
            // When Clientes is empty but TmpClientes has rows, the rows are copied column by
            // column into Clientes.
            if (iclientes <= 0)
            {
                iclientes = Convert.ToInt32("0" + Persistencia.ExecuteScalar("Select count(*) from TmpClientes"));

                if (iclientes > 0)
                {
                    Persistencia.ExecuteNoQuery("DELETE FROM Clientes");
                    Persistencia.ExecuteNoQuery("INSERT INTO Clientes(Cod_Cli,RazSocial_Cli,CNPJ_Cli,Limite_Cli,Status_Cli,Condicao_Cli,Vendedor_Cli,TipoPrc_Cli,LimiteDes_Cli,CondPadrao_cli) select Cod_Cli,RazSocial_Cli,CNPJ_Cli,Limite_Cli,Status_Cli,Condicao_Cli,Vendedor_Cli,TipoPrc_Cli,LimiteDes_Cli,CondPadrao_cli from TMPClientes");

                }
            }
            if (iver < 15)
            {
                try
                {
                    Persistencia.ExecuteNoQuery("alter table Clientes add Saldo_cli numeric(18,2);");
                }
                catch { }
                // A Clientes that already has Saldo_cli doesn't keep TmpClientes and Planos from
                // getting their columns.
                try
                {
                    // Both statements share one try, so if the TmpClientes column fails, the
                    // Planos column is skipped here; step 24 tries it again.
                    Persistencia.ExecuteNoQuery("alter table TmpClientes add Saldo_cli numeric(18,2);");
                    Persistencia.ExecuteNoQuery("alter table Planos add Cnpj_pla varchar(25);");
                }
                catch { }
                Persistencia.GravaConfig("W_Versao", "15");
            }

            if (iver < 16)
            {
                try
                {
                    Persistencia.ExecuteNoQuery("alter table Pedido_Itens add ValorItem numeric(18,2);");
                }
                catch { }
                Persistencia.GravaConfig("W_Versao", "16");
            }

            if (iver < 18)
            {
                try
                {
                    // Shares one try with the next statement, so a failure here leaves
                    // Composicao_Prod unadded.
                    Persistencia.ExecuteNoQuery("alter table Pedidos add NumPedCli numeric(18,0);");

                    Persistencia.ExecuteNoQuery("alter table Produtos add Composicao_Prod varchar(150);");


                }
                catch { }
                Persistencia.GravaConfig("W_Versao", "18");
            }

            if (iver < 19)
            {
                try
                {
                    // If the table already exists, the CREATE fails and the empty catch ignores
                    // it; step 25 runs the same statement.
                    Persistencia.ExecuteNoQuery("CREATE TABLE Restricoes(CodCli_rest numeric(18,0),CodPlano_rest numeric(18,0),CodProd_rest varchar(25),Tipo_rest int) ");
                }
                catch (Exception)
                {
                }
                Persistencia.GravaConfig("W_Versao", "19");
            }
            if (iver < 20)
            {
                try
                {
                    Persistencia.ExecuteNoQuery("ALTER TABLE CLIENTES Add MinimoGeral_cli numeric(18,2) ");
                }
                catch (Exception)
                {
                }
                Persistencia.GravaConfig("W_Versao", "20");
            }
            if (iver < 21)
            {
                try
                {
                    Persistencia.ExecuteNoQuery("CREATE TABLE TMPPEDIDO(CodCli_ttp numeric(18,0),CodPlano_ttp numeric(18,0),CodProd_ttp varchar(25),Quant_ttp int) ");

                }
                catch (Exception)
                {
                }
                Persistencia.GravaConfig("W_Versao", "21");
            }
            if (iver < 22)
            {
                try
                {
                    // The three ALTERs share one try, so the first failure skips the remaining
                    // ones.
                    Persistencia.ExecuteNoQuery("ALTER TABLE CLIENTES Add DtAlvara_cli varchar(10) ");
                    Persistencia.ExecuteNoQuery("ALTER TABLE CLIENTES Add DtAlvaraFunc_cli varchar(10) ");
                    Persistencia.ExecuteNoQuery("ALTER TABLE Produtos Add DtValidade_Prod varchar(20) ");
                }
                catch (Exception)
                {
                }
                try
                {
                    // Creates ENVIO and RETORNO folders under the startup directory if missing;
                    // any IO error is ignored and the version is still saved.
                    if (!Directory.Exists(Application.StartupPath + "\\ENVIO"))
                        Directory.CreateDirectory(Application.StartupPath + "\\ENVIO");
                    if (!Directory.Exists(Application.StartupPath + "\\RETORNO"))
                        Directory.CreateDirectory(Application.StartupPath + "\\RETORNO");
                }
                catch { }
                Persistencia.GravaConfig("W_Versao", "22");
            }


            if (iver < 23)
            {
                try
                {
                    Persistencia.ExecuteNoQuery("ALTER TABLE Prom_Produto Add DtIni_ppo DATE ");
                    Persistencia.ExecuteNoQuery("ALTER TABLE Prom_Produto Add DtFim_ppo DATE ");
                }
                catch (Exception)
                {
                }
                Persistencia.GravaConfig("W_Versao", "23");
            }


            if (iver < 24)
            {
                try
                {
                    Persistencia.ExecuteNoQuery("alter table Planos add Cnpj_pla varchar(25);");
                }
                catch (Exception)
                {
                }
                Persistencia.GravaConfig("W_Versao", "24");
            }

            if (iver < 25)
            {
                try
                {
                    Persistencia.ExecuteNoQuery("CREATE TABLE Restricoes(CodCli_rest numeric(18,0),CodPlano_rest numeric(18,0),CodProd_rest varchar(25),Tipo_rest int) ");
                }
                catch (Exception)
                {
                }
                Persistencia.GravaConfig("W_Versao", "25");
            }
        }

        /// <summary>
        /// Removes both dictionary entries by the sender's full type name. Any exception, such as
        /// ToString lacking a comma, is swallowed.
        /// </summary>
        public static void Frm_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                RemoveDictTela(sender.ToString().Substring(0, sender.ToString().IndexOf(",")));
                GC.Collect();
            }
            catch
            {
            }
        }

        /// <summary>
        /// True only for a non-empty string made entirely of ASCII digits. "123" is true; "", "-5",
        /// "1.5" and "12a" are false. A null Texto throws.
        /// </summary>
        public static bool IsNumeric(string Texto)
        {

            Regex Exp = new Regex("[^0-9]");
            return !Exp.IsMatch(Texto) && Texto != "";
        }


        /// <summary>
        /// Same registry logic as the void overload. A non-modal form becomes an MDI child of
        /// Parent, and the form is returned. In the modal case, ShowDialog has already returned by
        /// the time Tela is returned, so the form is closed.
        /// </summary>
        public static Form AbrirForm(string Nome, bool Modal, Form Parent)
        {
            Form Tela;
            if (TelasAbertas.ContainsKey(Nome))
            {
                Tela = TelasAbertas[Nome];
                Tela.Focus();
            }
            else
            {
                Type TipoForm = Type.GetType(Nome);
                Tela = (Form)Activator.CreateInstance(TipoForm);
                Tela.Resize += new EventHandler(Frm_Resize);
                Tela.FormClosed += new FormClosedEventHandler(Frm_FormClosed);

                AnalisaControl(Tela.Controls);
                SizeTelas.Add(Tela.ToString().Substring(0, Tela.ToString().IndexOf(",")), Tela.Size);
                TelasAbertas.Add(Nome, Tela);
                if (Modal)
                {
                    // A modal form can't be an MDI child: ShowDialog would throw.
                    Tela.ShowDialog();
                }
                else
                {
                    Tela.MdiParent = Parent;
                    Tela.Show();
                }
            }
            return Tela;

        }

        /// <summary>
        /// Scales each control from the baseline in its AccessibleName: height and top by propH,
        /// width and left by propW, and font size by propH. For example, a baseline of
        /// 20;100;12;40;8.25 with propH 1.5 and propW 2 becomes height 30, width 200, left 24, top
        /// 60 and font size 12.375.
        /// </summary>
        private static void ResizeControl(Control.ControlCollection Controls, double propH, double propW)
        {
            SizePoint OjPred = new SizePoint();
            float Size = 0;
            try
            {
                foreach (Control Control in Controls)
                {
                    // A Tag of "NC" exempts the control and all of its children from resizing.
                    if (Convert.ToString(Control.Tag) == "NC")
                    {
                        continue;
                    }

                    if (Control.Controls.Count > 0)
                    {
                        // Children are scaled from their own saved values, which are relative to
                        // this parent's starting size.
                        ResizeControl(Control.Controls, propH, propW);
                    }

                    if (Control.AccessibleName.Length > 0)
                    {
                        string[] p = Control.AccessibleName.Split(';');
                        OjPred.Height = Convert.ToInt32(p[0]);
                        OjPred.Width = Convert.ToInt32(p[1]);
                        OjPred.Left = Convert.ToInt32(p[2]);
                        OjPred.Top = Convert.ToInt32(p[3]);
                        Size = Convert.ToSingle(Convert.ToDecimal(Convert.ToDouble(p[4]) * propH));

                        Control.Height = Convert.ToInt32(OjPred.Height * propH);
                        Control.Width = Convert.ToInt32(OjPred.Width * propW);
                        Control.Left = Convert.ToInt32(OjPred.Left * propW);
                        Control.Top = Convert.ToInt32(OjPred.Top * propH);
                    }

                    if ((Control is Label) || (Control is TextBox))
                    {
                        // Only Labels and TextBoxes get the new font size. Size still holds the
                        // value from the last control that had a baseline.
                        Control.Font = new Font(Control.Font.FontFamily, Size);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The ratios compare the current form size with the size recorded when the form was
        /// opened. For example, an 800x600 form resized to 1200x900 gives propW 1.5 and propH 1.5.
        /// </summary>
        public static void FormResize(Form Frm, Size TelaAtual)
        {
            double propH = 0;
            double propW = 0;

            propH = Convert.ToDouble(Frm.Height) / Convert.ToDouble(TelaAtual.Height);
            propW = Convert.ToDouble(Frm.Width) / Convert.ToDouble(TelaAtual.Width);

            ResizeControl(Frm.Controls, propH, propW);
        }

        /// <summary>
        /// Forms without a recorded size are ignored, including Resize events that fire before
        /// registration.
        /// </summary>
        public static void Frm_Resize(object sender, EventArgs e)
        {
            if (SizeTelas.ContainsKey(sender.ToString().Substring(0, sender.ToString().IndexOf(","))))
            {
                FormResize((Form)sender, SizeTelas[sender.ToString().Substring(0, sender.ToString().IndexOf(","))]);
            }
        }

    }
    /// <summary>
    /// Wraps FrmMessagem and keeps the last form it created, so Close acts only on the most recent
    /// message.
    /// </summary>
    public class Msg
    {

        private FrmMessagem frm;
        public byte Show(string Texto)
        {
            frm = new FrmMessagem(Texto);

            frm.ShowDialog();
            return frm.Retorno();
        }
        public byte Show(string Texto, TipoMensagem Tipo)
        {
            frm = new FrmMessagem(Texto, Tipo);

            // A Progress message is shown without blocking, so the caller can keep working and
            // close it later with Close. In that case, Retorno is read straight away rather than
            // after the form closes.
            if (Tipo == TipoMensagem.Progress)
            {
                frm.Show();
            }
            else
            {
                frm.ShowDialog();
            }
            return frm.Retorno();
        }
        public byte Show(string Texto, TipoMensagem Tipo, Mensagem Mensagem)
        {
            frm = new FrmMessagem(Texto, Tipo, Mensagem);

            frm.ShowDialog();
            return frm.Retorno();
        }
        /// <summary>
        /// Throws if called before any Show, because frm is still null.
        /// </summary>
        public void Close()
        {
            frm.Fechar();
        }




    }
}
