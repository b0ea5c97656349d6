/*
 * Sends orders to the web service and reads back how they were served. MontarPedido and
 * BuscaRetorno first rebuild the service proxy from appSettings through AtualizarWEB, so each call
 * uses the current URL and credentials. MontarPedido fills missing billing and payment types from
 * the client's term before sending. BuscaRetorno maps the service status to a code, writes served
 * quantities and reason codes into the order's items and keeps the returned table in Ret2.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using System.Net;
using System.Configuration;


namespace PedEletronico
{
    /// <summary>
    /// Classe para todos os monte de faturamento.
    /// </summary>
    public class Faturamento
    {
        private DataTable CabPedido;
        private DataTable ItensPed;
        /// <summary>
        /// Built once by the constructor and replaced by AtualizarWEB before each send or query.
        /// </summary>
        private TordeRa.PeDados2 WebDados ;
        /// <summary>
        /// Last table returned by BuscaRetorno; column 4 holds the product code matched against the
        /// items and column 2 the served quantity.
        /// </summary>
        private DataTable Ret2;
        /// <summary>
        /// Construtora da Classe Faturamento
        /// </summary>
        public Faturamento()
        {
            
                // A missing PeDados2, UsuarioWS or SenhaWS key throws here, so the object cannot
                // be created without them.
                WebDados = new TordeRa.PeDados2();
                KeyValueConfigurationCollection Config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings;
                WebDados.Url = Config["PeDados2"].Value;
                WebDados.Credentials = new NetworkCredential(Config["UsuarioWS"].Value, Config["SenhaWS"].Value);
         
        }
        /// <summary>
        /// Atualiza o endereço da Web.
        /// </summary>
        public void AtualizarWEB()
        {
          WebDados = new TordeRa.PeDados2(); 
          ServicePointManager.Expect100Continue = false;
          KeyValueConfigurationCollection Config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings;
          WebDados.Url = Config["PeDados2"].Value;
          WebDados.Credentials = new NetworkCredential(Config["UsuarioWS"].Value, Config["SenhaWS"].Value);
        }


        //Cria colunas da tabela que chega no sistema
        private void CriarTables()
        {
            // Both tables are created fresh on each call, so calling again discards anything built
            // by a previous call.
            this.CabPedido = new DataTable("PED01");
            this.ItensPed = new DataTable("PED02");
            CabPedido.Columns.Clear();
            ItensPed.Columns.Clear();

            this.CabPedido.Columns.Add("P1NUMERO", typeof(int));
            this.CabPedido.Columns.Add("P1CODVEN", typeof(int));
            this.CabPedido.Columns.Add("P1DATA", typeof(DateTime));
            this.CabPedido.Columns.Add("P1CODCLI", typeof(Int64));
            this.CabPedido.Columns.Add("P1PVTIP", typeof(string));
            this.CabPedido.Columns.Add("P1PVTAB", typeof(string));
            this.CabPedido.Columns.Add("P1DESC", typeof(double));
            this.CabPedido.Columns.Add("P1CODBCO", typeof(byte));
            this.CabPedido.Columns.Add("P1CODBCO2", typeof(byte));
            this.CabPedido.Columns.Add("P1TIPPCO", typeof(byte));
            this.CabPedido.Columns.Add("P1OBS", typeof(string));
            this.CabPedido.Columns.Add("P1TIPNOT", typeof(byte));
            this.CabPedido.Columns.Add("P1ORIPCO", typeof(byte));
            this.CabPedido.Columns.Add("P1VALBRU", typeof(double));
            this.CabPedido.Columns.Add("P1VALDES", typeof(double));
            this.CabPedido.Columns.Add("P1VALFIN", typeof(double));
            this.CabPedido.Columns.Add("P1VALLIQ", typeof(double));
            this.CabPedido.Columns.Add("P1STATUS", typeof(int));
            this.CabPedido.Columns.Add("P1CASAS", typeof(string));
            this.CabPedido.Columns.Add("P1CREDITO_TIPO", typeof(string));
            this.CabPedido.Columns.Add("P1CREDITO_PP", typeof(string));
            this.CabPedido.Columns.Add("P1POR", typeof(byte));
            this.CabPedido.Columns.Add("P1CODEMP", typeof(byte));

            this.ItensPed.Columns.Add("P2NUMERO", typeof(long));
            this.ItensPed.Columns.Add("P2ITEM", typeof(int)); 
            this.ItensPed.Columns.Add("P2CODPRO",typeof(string));
            this.ItensPed.Columns.Add("P2QTD", typeof(int));
            this.ItensPed.Columns.Add("P2PRECO", typeof(double));
            this.ItensPed.Columns.Add("P2DES1", typeof(double));
            this.ItensPed.Columns.Add("P2DES2", typeof(double));
            this.ItensPed.Columns.Add("P2DES3", typeof(double));
            this.ItensPed.Columns.Add("P2DESF", typeof(int));
            this.ItensPed.Columns.Add("P2TOTLIQ", typeof(double));
            this.ItensPed.Columns.Add("P2PROMOCAO", typeof(string));
            this.ItensPed.Columns.Add("P2KIT", typeof(string));
            this.ItensPed.Columns.Add("P2LOTE", typeof(string));
            this.ItensPed.Columns.Add("P2BON", typeof(string));
            this.ItensPed.Columns.Add("P2NOMPRO", typeof(string));
            this.ItensPed.Columns.Add("P2MARCA", typeof(string));
            this.ItensPed.Columns.Add("P2UND", typeof(string));
            this.ItensPed.Columns.Add("P2STATUS", typeof(int));
            this.ItensPed.Columns.Add("P2QTDFAT", typeof(int));
         
        }


        private void MontaTipoCompra(ref string Tipo, ref string Fat, TordeRa.Pedido Ped)
        {
            Tipo = Persistencia.GetPrazoCliente(Ped.CodCliente);
            // GetPrazoCliente must return "billing;payment": "11;AP" gives Fat "11" and Tipo "AP",
            // while a value without ';' throws IndexOutOfRangeException.
            Fat = Tipo.Split(Convert.ToChar(";"))[0];
            Tipo = Tipo.Split(Convert.ToChar(";"))[1];
            
            
        }
      
        /// <summary>
        /// Realiza o monte do pedido que será enviado para a web.
        /// </summary>
        /// <param name="Ped"></param>
        /// <returns></returns>
        public int MontarPedido(ref TordeRa.Pedido Ped)
        {

            AtualizarWEB();
            string Tipo = "";
            string Fat = "";
            int Retorno = 0;
            // A client code of 0 or less returns 9 without contacting the service.
            if (Ped.CodCliente <= 0) { Retorno = 9; return Retorno; }
            // This rewrite runs before the defaults below, so it applies only to a payment type
            // set by the caller, not to one filled from the client's term.
            if (Ped.TipoFaturamento == "11" && Ped.TipoPagamento == "AP" && Geral.CliTO)
            {
                Ped.TipoFaturamento = "63";
            }

            // The client's term is used only when no payment type was given, and then it replaces
            // any billing type already set as well.
            if (string.IsNullOrEmpty(Ped.TipoPagamento))
            {
                MontaTipoCompra(ref Tipo, ref Fat, Ped);
                Ped.TipoFaturamento = Fat;
                Ped.TipoPagamento = Tipo;
            }
            // Any other return value comes straight from the service.
            Retorno = WebDados.EnviarPedido(Ped);
            return Retorno;

          
        
        }

        /// <summary>
        /// Busca o Retorno do sistema.
        /// </summary>
        /// <param name="Ped"></param>
        public void BuscaRetorno(ref TordeRa.Pedido Ped)
        {
            AtualizarWEB();
       
            int Status = 0;
            int Ind = 0;
            TordeRa.Produto ProdAux = new TordeRa.Produto();
            List<TordeRa.Produto> Prods = new List<TordeRa.Produto>();
            




            // The status comes from a separate call; Ret2 holds the per-item rows.
            Ped.StatusRet = WebDados.GetStatusRetorno(Ped.Numero, Ped.CodCliente);
            Ret2 = WebDados.BuscaRetorno(Ped.Numero, Ped.CodCliente); 

            // Mapping: 0 to -1, 2 to 1, 5 to 10, 3 to 13, and 1, 4 or 6 to -2 with StatusRet
            // forced to 1; any other value leaves Status at 0. The result is stored as text in
            // CodProjeto.
            switch (Ped.StatusRet) 
            { 
              case 0: 
                    Status=-1; 
                    break; 
              case 2: 
                    Status=1; 
                    break; 
              case 5: 
                    Status=10; 
                    break; 
              case 3: 
                    Status=13; 
                    break; 
              case 1: 
              case 4: 
              case 6: 
                    Status=-2; 
                    Ped.StatusRet = 1; 
                    break; 
             }

            Ped.CodProjeto = Status.ToString(); 
            // Status -1 leaves every item untouched.
            if(Status!=-1) 
            { 
                // Prods copies the items in the same order, so an index found in it addresses the
                // same item in Ped.Itens.
                if(Ped.Itens!=null) 
                  { 
                      Prods.AddRange(Ped.Itens); 
                  } 
                for(int i=0;i<Ret2.Rows.Count;i++) 
                   { 
                       // Only the first item whose CodProdCliente equals column 4 is updated; rows
                       // with no matching item are ignored.
                       Ind=Prods.FindIndex(b => b.CodProdCliente==Convert.ToString(Ret2.Rows[i].ItemArray.GetValue(4))); 
                       if(Ind>-1) 
                       { 
                           ProdAux = Ped.Itens[Ind]; 
                           // The "0" prefix turns an empty quantity into 0.
                           ProdAux.QuantAtendida =Convert.ToInt32("0"+Ret2.Rows[i].ItemArray.GetValue(2)); 
                           // Status -2 keeps the item's current Motivo; any other code is padded
                           // to two digits, so 1 becomes "01" and 0 becomes "00".
                           if (Status != -2) { ProdAux.Motivo = Status.ToString().PadLeft(2, Convert.ToChar("0")); } 
                           // The modified copy is written back by index so the change reaches
                           // Ped.Itens.
                           Ped.Itens[Ind]= ProdAux; 
                       }
                    } 
                for(int j=0;j<Prods.Count;j++) 
                   { 
                       ProdAux = Ped.Itens[j]; 
                       // Items still at "00" get "06" when nothing was served and "07" when less
                       // than Quantidade was; a full quantity keeps "00". This also covers items
                       // that had no row in Ret2 but already held "00".
                       if(ProdAux.Motivo=="00") 
                       { if(ProdAux.QuantAtendida==0) ProdAux.Motivo="06"; else if (ProdAux.QuantAtendida < ProdAux.Quantidade) ProdAux.Motivo = "07"; 
                           Ped.Itens[j]=ProdAux; 
                       } 
                   } 
                   
            }
        }
    }
}
