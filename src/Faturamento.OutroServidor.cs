/*
 * Sends orders to the remote order service and reads back how they were served. MontarPedido
 * validates the customer and adjusts billing and payment types, possibly from the customer's
 * stored term, then submits the order. BuscaRetorno fetches the status and served quantities,
 * turns the status into a result code stored in Ped.CodProjeto, and writes served quantities and
 * reason codes into the order's items. Both methods rebuild the service client from config through
 * AtualizarWEB before calling it.
 */
using System;
using System.Data.SQLite;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace PedEletronico
{
    public class Faturamento
    {
        DataTable CabPedido;
        DataTable ItensPed;
        TordeRa.PeDados2 WebDados;
        DataTable Ret1;
        DataTable Ret2;

        public Faturamento()
        {
            WebDados = new PedEletronico.TordeRa.PeDados2();
            System.Configuration.KeyValueConfigurationCollection Config = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None).AppSettings.Settings;
            WebDados.Url = Config["PeDados2"].Value;
            WebDados.Credentials = new System.Net.NetworkCredential(Config["UsuarioWS"].Value, Config["SenhaWS"].Value);

        }

        /// <summary>
        /// Creates a new client and rereads the config file on every call, so URL and credential
        /// changes take effect without recreating Faturamento.
        /// </summary>
        public void AtualizarWEB()
        {
            WebDados = new PedEletronico.TordeRa.PeDados2();
            System.Net.ServicePointManager.Expect100Continue = false;
            System.Configuration.KeyValueConfigurationCollection Config = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None).AppSettings.Settings;
            WebDados.Url = Config["PeDados2"].Value;
            WebDados.Credentials = new System.Net.NetworkCredential(Config["UsuarioWS"].Value, Config["SenhaWS"].Value);
        }

        private void CriarTables()
        {
            CabPedido = new System.Data.DataTable("PED01");
            ItensPed = new System.Data.DataTable("PED02");
            CabPedido.Columns.Clear();
            ItensPed.Columns.Clear();
            CabPedido.Columns.Add("P1NUMERO",typeof(int));
            CabPedido.Columns.Add("P1CODVEN",typeof(int));
            CabPedido.Columns.Add("P1DATA",typeof(DateTime));
            CabPedido.Columns.Add("P1CODCLI",typeof(long));
            CabPedido.Columns.Add("P1PVTIP",typeof(string));
            CabPedido.Columns.Add("P1PVTAB",typeof(string));
            CabPedido.Columns.Add("P1DESC",typeof(double));
            CabPedido.Columns.Add("P1CODBCO",typeof(byte));
            CabPedido.Columns.Add("P1CODBCO2",typeof(byte));
            CabPedido.Columns.Add("P1TIPPCO",typeof(byte));
            CabPedido.Columns.Add("P1OBS",typeof(string));
            CabPedido.Columns.Add("P1TIPNOT",typeof(byte));
            CabPedido.Columns.Add("P1ORIPCO",typeof(byte));
            CabPedido.Columns.Add("P1VALBRU",typeof(double));
            CabPedido.Columns.Add("P1VALDES",typeof(double));
            CabPedido.Columns.Add("P1VALFIN",typeof(double));
            CabPedido.Columns.Add("P1VALLIQ",typeof(double));
            CabPedido.Columns.Add("P1STATUS",typeof(int));
            CabPedido.Columns.Add("P1CASAS",typeof(string));
            CabPedido.Columns.Add("P1CREDITO_TIPO",typeof(string));
            CabPedido.Columns.Add("P1CREDITO_PP",typeof(string));

            CabPedido.Columns.Add("P1POR", typeof(byte));
            CabPedido.Columns.Add("P1CODEMP", typeof(byte));

            ItensPed.Columns.Add("P2NUMERO",typeof(long));
            ItensPed.Columns.Add("P2ITEM",typeof(int));
            ItensPed.Columns.Add("P2CODPRO",typeof(string));
            ItensPed.Columns.Add("P2QTD",typeof(int));
            ItensPed.Columns.Add("P2PRECO",typeof(double));
            ItensPed.Columns.Add("P2DES1",typeof(double));
            ItensPed.Columns.Add("P2DES2",typeof(double));
            ItensPed.Columns.Add("P2DES3",typeof(double));
            ItensPed.Columns.Add("P2DESF",typeof(int));
            ItensPed.Columns.Add("P2TOTLIQ",typeof(double));
            ItensPed.Columns.Add("P2PROMOCAO",typeof(string));
            ItensPed.Columns.Add("P2KIT",typeof(string));
            ItensPed.Columns.Add("P2LOTE",typeof(string));
            ItensPed.Columns.Add("P2BON",typeof(string));
            ItensPed.Columns.Add("P2NOMPRO", typeof(string));
            ItensPed.Columns.Add("P2MARCA", typeof(string));
            ItensPed.Columns.Add("P2UND", typeof(string));

            ItensPed.Columns.Add("P2STATUS", typeof(int));
            ItensPed.Columns.Add("P2QTDFAT", typeof(int));
        }
        /// <summary>
        /// Splits the customer's stored term on ';': the first part becomes the billing type and
        /// the second the payment type, e.g. 11;AP gives Fat 11 and Tipo AP. A value without ';'
        /// throws IndexOutOfRangeException.
        /// </summary>
        private void MontaTipoCompra(ref string Tipo, ref string Fat, TordeRa.Pedido Ped)
        {
            Tipo = Persistencia.GetPrazoCliente(Ped.CodCliente);
            Fat=Tipo.Split(Convert.ToChar(";"))[0];
            Tipo=Tipo.Split(Convert.ToChar(";"))[1];
            
        }
        
        /// <summary>
        /// Returns 9 for a customer code below 1 without contacting the service; otherwise it
        /// returns whatever EnviarPedido returns. Ped is passed by ref, so the caller sees the
        /// adjusted types.
        /// </summary>
        public int MontarPedido(ref TordeRa.Pedido Ped)
        {
            AtualizarWEB();
            string Tipo = "";
            string Fat = "";
            int Ret = 0;
            if ((Ped.CodCliente < 1))
            {
                Ret = 9;
                return Ret;
            }
            // Billing type 11 with payment AP becomes 63 when Geral.CliTO is set; because AP is
            // non-empty, this rule and the fallback below never both apply.
            if (Ped.TipoFaturamento == "11" && Ped.TipoPagamento == "AP" && Geral.CliTO)
            {
                Ped.TipoFaturamento = "63";
            }

            // With no payment type, both types are replaced by the customer's stored term,
            // overwriting any billing type already set.
            if (string.IsNullOrEmpty(Ped.TipoPagamento))
            {
                MontaTipoCompra(ref Tipo, ref Fat, Ped);
                Ped.TipoFaturamento = Fat;
                Ped.TipoPagamento = Tipo;
            }



            Ret = WebDados.EnviarPedido(Ped);
            return Ret;
           
        }
        
        public void BuscaRetorno(ref TordeRa.Pedido Ped)
        {
            AtualizarWEB();
            int Resul=0;
            int Inde = 0;
            bool Cancela = false;
            TordeRa.Produto Prod = new PedEletronico.TordeRa.Produto();
            System.Collections.Generic.List<TordeRa.Produto> Itens = new System.Collections.Generic.List<TordeRa.Produto>();
            Ped.StatusRet = WebDados.GetStatusRetorno(Ped.Numero, Ped.CodCliente);
            Ret2 = WebDados.BuscaRetorno(Ped.Numero, Ped.CodCliente);

            // Status 0, 1, 2 and 7 give -1 (not served); -6, 3 and 6 give 1; 4, 5 and -2 give 10,
            // 13 and 99; 8 and 9 give -2. Status -7 gives -2 only if some return row has a served
            // quantity above zero. Unlisted statuses leave the result at 0.
            switch (Ped.StatusRet)
            {
                case 0:
                case 1:
                case 2:
                case 7:
                    Resul = -1;//nao atendido;
                    break;
                case -6:
                case 3:
                case 6:
                    Resul = 1; //atendido Parcialmente
                    break;
                case 4:
                    Resul = 10; // Sem Saldo na Empresa
                    break;
                case 5:
                    Resul = 13;//Desd. Inferior Min.
                    break;
                case -7:
                case 8:
                case 9:
                    // Os itens atendidos são os que o retorno (Ret2) traz com quantidade atendida.
                    if (Ped.StatusRet == -7 && !(Ret2.Rows.Cast<DataRow>().Count(r => Convert.ToInt32("0" + r.ItemArray.GetValue(2)) > 0) > 0))
                        Resul = -1; //nao atendido
                    else
                    {
                        // Served: items keep their current Motivo, and StatusRet is reported to
                        // the caller as 1.
                        Resul = -2;
                        Ped.StatusRet = 1;
                    }
                    break;
               case -2:
                    Resul = 99;
                    break;
            }
            Ped.CodProjeto = Resul.ToString();
            // An unserved order stops here, with CodProjeto set and its items untouched.
            if (Resul==-1)
                return;

            if (Ped.Itens != null)
            {
                // Itens is a copy used only to find positions, and updates go to Ped.Itens. With
                // no items, every lookup returns -1 and both loops do nothing.
                Itens.AddRange(Ped.Itens);
                
            }
            for (int t = 0; t < Ret2.Rows.Count; t++)
            {
                // Column 4 of each return row is matched exactly to CodProdCliente. FindIndex
                // takes the first match, so with repeated product codes only the first item is
                // updated, by each matching row in turn.
                Inde=Itens.FindIndex(b => b.CodProdCliente == Convert.ToString(Ret2.Rows[t].ItemArray.GetValue(4)));
                if (Inde>-1)
                {
                    Prod = Ped.Itens[Inde];
                    // Column 2 holds the served quantity; an empty value reads as 0.
                    Prod.QuantAtendida = Convert.ToInt32("0" + Ret2.Rows[t].ItemArray.GetValue(2));
                    if (Resul != -2)
                    {
                        // Other results become two-digit reasons, e.g. 1 gives 01, 0 gives 00 and
                        // 13 gives 13.
                        Prod.Motivo = (Resul.ToString().PadLeft(2, Convert.ToChar("0")));
                    }
                    Ped.Itens[Inde] = Prod;
                }
            }
            for (int x = 0; x < Itens.Count; x++)
            {
                Prod = Ped.Itens[x];
                // Items still at 00 get 06 when nothing was served and 07 when partly served, e.g.
                // 4 of 10 gives 07; fully served items stay 00.
                if (Prod.Motivo == "00")
                {
                    if (Prod.QuantAtendida == 0)
                        Prod.Motivo = "06";
                    else if (Prod.QuantAtendida < Prod.Quantidade)
                        Prod.Motivo = "07";
                    
                    Ped.Itens[x] = Prod;
                }
            }
            
        }

    }
}
