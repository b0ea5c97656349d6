/*
 * Refreshes the local SQLite catalog from remote services. Cadastros fetches one DataSet of
 * products, clients, promotions and promotion items, and copies Clientes into TMPClientes. It then
 * empties and refills each local table phase by phase, publishing progress through
 * Geral.FaseAtual, Geral.Total and Geral.Atual. It ends by recording the update date and calling
 * BuscarLimites, which asks a credit service for each client's limit, open total and available
 * balance and writes them into Clientes. Failures are absorbed: credit errors fall back to fixed
 * amounts, and a failed catalog refresh restores Clientes from the copy and shows the message.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Threading;
using System.ServiceModel;
using System.Collections.Generic;
using System.Net;
using System.Linq;
using System.Text;
using PedEletronico.wcfClient;

namespace PedEletronico
{
    public class ClAtualizar
    {
        /// <summary>
        /// Both fields are shared by the Cadastros phases: ds keeps the whole downloaded DataSet,
        /// and DataR is reassigned to whichever table the current phase reads.
        /// </summary>
        DataTable DataR;
        DataSet ds;

        public ClAtualizar(string DirAtual)
        {      
        }

        /// <summary>
        /// Removes every single quote and asterisk, so D'OR*10 becomes DOR10; the product phase
        /// applies it to descriptions.
        /// </summary>
        private string LimparTexto(string Texto)
        {
            Texto=Texto.Replace("'", "");
            Texto = Texto.Replace("*", "");
            return Texto;
        }
       
        /// <summary>
        /// Queries the credit service once per CNPJ from Persistencia.BuscaCNPJS and overwrites
        /// Limite_cli, Compras_Cli and Saldo_Cli of the matching client; service failures end in
        /// fixed fallback amounts rather than an exception.
        /// </summary>
        public void BuscarLimites()
        {
            try
            {
                List<long> Clientes = Persistencia.BuscaCNPJS();
                CreditoClienteClient Cliente = new CreditoClienteClient();
                Cliente.Endpoint.Address = new System.ServiceModel.EndpointAddress("http://203.0.113.10:8016/CreditoCliente.svc");
               
                foreach (long cnpj in Clientes)
                {
                    try
                    {
                        CREDITO Cli = Cliente.Obter(cnpj);
                        if (Cli.LIMITE_CREDITO == 0)
                        {
                            Cli.LIMITE_CREDITO = 999999.99;
                            Cli.CREDITO_DISPONIVEL =System.Convert.ToDouble((Cli.LIMITE_CREDITO - Cli.TOTAL_EM_ABERTO).ToString("F"));
                        }
                        // Each amount is formatted with two decimals and any comma becomes a dot,
                        // so under a comma-decimal culture 1234.5 becomes the SQL literal 1234.50.
                        // The CAST compares the stored CNPJ numerically, so the zero-padded text
                        // 00012345000199 written by Cadastros matches the long 12345000199.
                        Persistencia.ExecuteNoQuery("UPDATE Clientes set Limite_cli =" + Cli.LIMITE_CREDITO.ToString("F").Replace(",", ".") + ",Compras_Cli =" + Cli.TOTAL_EM_ABERTO.ToString("F").Replace(",", ".") + ",Saldo_Cli =" + Cli.CREDITO_DISPONIVEL.ToString("F").Replace(",", ".") + " WHERE CAST( Cnpj_cli as numeric(18,0)) =" + cnpj);
                        // Five seconds per successful client: 120 clients take at least ten
                        // minutes.
                        Thread.Sleep(5000);
                        
                    }
                    catch
                    {
                        // A failure for one client writes fixed amounts for that CNPJ only, and
                        // the loop continues; if this update throws too, the outer catch takes
                        // over.
                        Persistencia.ExecuteNoQuery("UPDATE Clientes set Limite_cli =899999.99,Compras_Cli =9999.99,Saldo_Cli =899999.99 WHERE CAST( Cnpj_cli as numeric(18,0)) ="+cnpj);
                    }
                }
                // Close can throw on a faulted channel; Abort then releases it.
                try
                {
                    Cliente.Close();
                }
                catch
                {
                    Cliente.Abort();
                }

            }
            catch
            {

                // Here the fixed amounts go to every client whose Saldo_Cli is null or zero;
                // clients that already have a balance keep it.
                Persistencia.ExecuteNoQuery("UPDATE Clientes set Limite_cli =899999.99,Compras_Cli =9999.99,Saldo_Cli =899999.99 where COALESCE(Saldo_Cli,0)=0");
            }
              
        }
        /// <summary>
        /// Replaces Produtos, Clientes, Promocao and Prom_Produto in that order, each phase in its
        /// own transaction opened while Tudo is open, then refreshes limits. Nothing is rethrown,
        /// so a caller cannot tell failure from success by how the call returns.
        /// </summary>
        public void Cadastros()
        {
            List<long> CNPJ;
            // Codes inserted from CADCLI, so that CADCLI2 only adds codes not already present.
            List<int> CodClientes = new List<int>();
            StringBuilder Cor = new StringBuilder();
            int Quantidade=0;
            // Aberta depois da cópia de Clientes em TMPClientes: uma falha daí em diante desfaz todas as fases.
            SQLiteTransaction Tudo = null;
            try
            {
                
                CNPJ = Persistencia.BuscaCNPJS();
                TordeRa.PeDados2 WebDados = new TordeRa.PeDados2();
                // A missing PeDados2, UsuarioWS or SenhaWS setting makes .Value throw before
                // anything is deleted.
                System.Configuration.KeyValueConfigurationCollection Config = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None).AppSettings.Settings;
                WebDados.Url = Config["PeDados2"].Value;
                WebDados.Credentials = new System.Net.NetworkCredential(Config["UsuarioWS"].Value, Config["SenhaWS"].Value);
                ServicePointManager.Expect100Continue = false;
                // 720000 ms is twelve minutes, for the single call that returns every table.
                WebDados.Timeout = 720000;
                // A table missing from this result leaves DataR null at its phase, which throws on
                // Rows and triggers the restore.
                ds = WebDados.BuscarDadosGeral(CNPJ.ToArray());
                DataR = ds.Tables["CADPRO"];
                Persistencia.ExecuteNoQuery("DELETE FROM TMPClientes");
                // Snapshot for the catch. Only these ten columns are copied, so Compras_Cli and
                // Saldo_Cli do not return on restore.
                Persistencia.ExecuteNoQuery("INSERT INTO TMPClientes(Cod_Cli,RazSocial_Cli,CNPJ_Cli,Limite_Cli,Status_Cli,Prazo_Cli,Condicao_cli,DescPrazo_Cli,Vendedor_Cli,LimiteDes_Cli) select Cod_Cli,RazSocial_Cli,CNPJ_Cli,Limite_Cli,Status_Cli,Prazo_Cli,Condicao_cli,DescPrazo_Cli,Vendedor_Cli,LimiteDes_Cli from Clientes");
                Tudo = Persistencia.cnn.BeginTransaction();
                Persistencia.ExecuteNoQuery("DELETE FROM Produtos");
                Thread.Sleep(1000);
                Geral.FaseAtual = "Atualizando Produtos";
                // Atual is the zero-based row index, so it ends at Total - 1.
                Geral.Total = DataR.Rows.Count;
                SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand(PedEletronico.Persistencia.cnn);
                using (SQLiteTransaction tr = Persistencia.cnn.BeginTransaction())
                {
                    for (int t = 0; t < DataR.Rows.Count; t++)
                    {
                        Geral.Atual = t;
                        // Rows with an empty or DBNull product code are skipped, since
                        // Convert.ToString gives an empty string for DBNull.
                        if (Convert.ToString(DataR.Rows[t].ItemArray.GetValue(0)) != "")
                        {
                            cmd.Parameters.Clear();
                            cmd.CommandText = "INSERT INTO Produtos(CodProd_Prod,DescProd_Prod,Preco_Prod,Desconto_Prod,Estoque_Prod,CodBarra_Prod,Un_Prod,QtEmb_Prod,Repasse_Prod,NomeLab_prod,Ramo_Prod) VALUES(@CodProd,@DescProd,@Preco,@Desconto,@Estoque,@CodBarra,@Un,@QtEmb,@Repasse,@NomeLab,@Ramo);";
                            cmd.Parameters.AddWithValue("@CodProd", Convert.ToString(DataR.Rows[t].ItemArray.GetValue(0)));
                            cmd.Parameters.AddWithValue("@DescProd", LimparTexto(Convert.ToString(DataR.Rows[t].ItemArray.GetValue(1))));
                            // Prefixing 0 lets an empty value parse as 0, giving 0.00. Under a
                            // comma culture, 12.5 reads as 012,5, parses to 12.5 and is stored as
                            // 12.50. A negative value becomes 0-3, which does not parse, and the
                            // exception sends the whole update to the catch.
                            cmd.Parameters.AddWithValue("@Preco", Convert.ToDouble("0" + DataR.Rows[t].ItemArray.GetValue(3)).ToString("F").Replace(",", "."));
                            cmd.Parameters.AddWithValue("@Desconto", Convert.ToDouble("0" + DataR.Rows[t].ItemArray.GetValue(7)).ToString("F").Replace(",", "."));
                            cmd.Parameters.AddWithValue("@Estoque", Convert.ToString(DataR.Rows[t].ItemArray.GetValue(5)));
                            // Barcodes are left-padded to 13 characters, so 7891234 becomes
                            // 0000007891234; PadLeft never truncates longer ones.
                            cmd.Parameters.AddWithValue("@CodBarra", Convert.ToString(DataR.Rows[t].ItemArray.GetValue(4)).PadLeft(13, Convert.ToChar("0")));
                            cmd.Parameters.AddWithValue("@Un", Convert.ToString(DataR.Rows[t].ItemArray.GetValue(2)));
                            cmd.Parameters.AddWithValue("@QtEmb", "0" + Geral.LimparCaracteres(Convert.ToString(DataR.Rows[t].ItemArray.GetValue(10))));
                            cmd.Parameters.AddWithValue("@Repasse", Convert.ToDouble("0" + DataR.Rows[t].ItemArray.GetValue(8)).ToString("F").Replace(",", "."));
                            cmd.Parameters.AddWithValue("@NomeLab", Convert.ToString(DataR.Rows[t].ItemArray.GetValue(11)));
                            cmd.Parameters.AddWithValue("@Ramo", Convert.ToString(DataR.Rows[t].ItemArray.GetValue(12)));
                            cmd.ExecuteNonQuery();
                        }
                    }
                    tr.Commit();     
                }
                Quantidade = 0;
                Cor.Remove(0, Cor.Length);
                Geral.FaseAtual = "Atualizando Clientes";
                DataR = ds.Tables["CADCLI"];
                Geral.Total = DataR.Rows.Count;
                // Clientes is emptied only after the TMPClientes snapshot exists, which the catch
                // uses to rebuild it.
                Persistencia.ExecuteNoQuery("DELETE  FROM Clientes");
                cmd = new System.Data.SQLite.SQLiteCommand(PedEletronico.Persistencia.cnn);
                using (SQLiteTransaction tr = Persistencia.cnn.BeginTransaction())
                {
                    for (int t = 0; t < DataR.Rows.Count; t++)
                    {
                        try
                        {
                            // Column 9 is saved under a key built from the client code, e.g. code
                            // 123 gives W_DataAlvara_123; failures are ignored so one bad row does
                            // not stop the phase.
                            Persistencia.GravaConfig("W_DataAlvara_" + DataR.Rows[t].ItemArray.GetValue(0), Convert.ToString(DataR.Rows[t].ItemArray.GetValue(9)));
                        }
                        catch
                        { }
                        // A non-integer code throws here and sends the whole update to the restore
                        // path.
                        CodClientes.Add(Convert.ToInt32( DataR.Rows[t].ItemArray.GetValue(0)));
                        Geral.Atual = t;
                        cmd.Parameters.Clear();
                        cmd.CommandText = "INSERT INTO Clientes(Cod_Cli,RazSocial_Cli,CNPJ_Cli,Limite_Cli,Status_Cli,Prazo_Cli,Condicao_cli,DescPrazo_Cli,Vendedor_Cli,LimiteDes_Cli) VALUES(@Cod,@RazSocial,@Cnpj,@Limite,@Status,@Prazo,@Condicao,@DescPrazo,@Vendedor,@LimiteDes)";
                        cmd.Parameters.AddWithValue("@Cod", Convert.ToString(DataR.Rows[t].ItemArray.GetValue(0)));
                        cmd.Parameters.AddWithValue("@RazSocial", Convert.ToString(DataR.Rows[t].ItemArray.GetValue(1)));
                        // Padded to 14 digits, e.g. 12345000199 becomes 00012345000199.
                        cmd.Parameters.AddWithValue("@Cnpj", Convert.ToString(DataR.Rows[t].ItemArray.GetValue(2)).PadLeft(14, Convert.ToChar("0")));
                        // Copied with commas turned into dots, not reformatted: 1500,5 is stored
                        // as 1500.5.
                        cmd.Parameters.AddWithValue("@Limite", Convert.ToString(DataR.Rows[t].ItemArray.GetValue(4)).Replace(",", "."));
                        cmd.Parameters.AddWithValue("@Status", Convert.ToString(DataR.Rows[t].ItemArray.GetValue(3)));
                        cmd.Parameters.AddWithValue("@Prazo", Convert.ToString(DataR.Rows[t].ItemArray.GetValue(5)));
                        cmd.Parameters.AddWithValue("@Condicao", Convert.ToString(DataR.Rows[t].ItemArray.GetValue(6)));
                        cmd.Parameters.AddWithValue("@DescPrazo", Convert.ToString(DataR.Rows[t].ItemArray.GetValue(7)));
                        cmd.Parameters.AddWithValue("@Vendedor", Convert.ToString(DataR.Rows[t].ItemArray.GetValue(8)));
                        cmd.Parameters.AddWithValue("@LimiteDes", Convert.ToString(DataR.Rows[t].ItemArray.GetValue(10)).Replace(",", "."));
                        cmd.ExecuteNonQuery();
                    }
                    tr.Commit();
                }
                // CADCLI2 supplements CADCLI, and rows whose code is in CodClientes are skipped.
                // CodClientes is not extended in this loop, so a code repeated within CADCLI2 is
                // inserted once per occurrence. Geral.Total and Atual are not updated here.
                DataR = ds.Tables["CADCLI2"];
                cmd = new System.Data.SQLite.SQLiteCommand(PedEletronico.Persistencia.cnn);
                using (SQLiteTransaction tr = Persistencia.cnn.BeginTransaction())
                {
                    for (int t = 0; t < DataR.Rows.Count; t++)
                    {
                        if (!(CodClientes.Contains(Convert.ToInt32(DataR.Rows[t].ItemArray.GetValue(0)))))
                        {
                            try
                            {
                                Thread.Sleep(1000);
                                Persistencia.GravaConfig("W_DataAlvara_" + DataR.Rows[t].ItemArray.GetValue(0), Convert.ToString(DataR.Rows[t].ItemArray.GetValue(9)));
                            }
                            catch
                            { 
                                
                            }
                            
                        cmd.Parameters.Clear();
                        cmd.CommandText = "INSERT INTO Clientes(Cod_Cli,RazSocial_Cli,CNPJ_Cli,Limite_Cli,Status_Cli,Prazo_Cli,Condicao_cli,DescPrazo_Cli,Vendedor_Cli,LimiteDes_Cli) VALUES(@Cod,@RazSocial,@Cnpj,@Limite,@Status,@Prazo,@Condicao,@DescPrazo,@Vendedor,@LimiteDes)";
                        cmd.Parameters.AddWithValue("@Cod", Convert.ToString(DataR.Rows[t].ItemArray.GetValue(0)));
                        cmd.Parameters.AddWithValue("@RazSocial", Convert.ToString(DataR.Rows[t].ItemArray.GetValue(1)));
                        cmd.Parameters.AddWithValue("@Cnpj", Convert.ToString(DataR.Rows[t].ItemArray.GetValue(2)).PadLeft(14, Convert.ToChar("0")));
                        cmd.Parameters.AddWithValue("@Limite", Convert.ToString(DataR.Rows[t].ItemArray.GetValue(4)).Replace(",", "."));
                        cmd.Parameters.AddWithValue("@Status", Convert.ToString(DataR.Rows[t].ItemArray.GetValue(3)));
                        cmd.Parameters.AddWithValue("@Prazo", Convert.ToString(DataR.Rows[t].ItemArray.GetValue(5)));
                        cmd.Parameters.AddWithValue("@Condicao", Convert.ToString(DataR.Rows[t].ItemArray.GetValue(6)));
                        cmd.Parameters.AddWithValue("@DescPrazo", Convert.ToString(DataR.Rows[t].ItemArray.GetValue(7)));
                        cmd.Parameters.AddWithValue("@Vendedor", Convert.ToString(DataR.Rows[t].ItemArray.GetValue(8)));
                        cmd.Parameters.AddWithValue("@LimiteDes", Convert.ToString(DataR.Rows[t].ItemArray.GetValue(10)).Replace(",", "."));
                        cmd.ExecuteNonQuery();
                        }
                    }
                    tr.Commit();
                }
                Geral.FaseAtual = "Atualizando Promocoes";
                DataR = ds.Tables["CADPPR1"];
                Geral.Total = DataR.Rows.Count;
                Persistencia.ExecuteNoQuery("DELETE  FROM Promocao");
                cmd = new System.Data.SQLite.SQLiteCommand(PedEletronico.Persistencia.cnn);
                using (SQLiteTransaction tr = Persistencia.cnn.BeginTransaction())
                {
                    for (int t = 0; t < DataR.Rows.Count; t++)
                    {
                        Geral.Atual = t;
                        cmd.Parameters.Clear();
                        // Prazo is always '0'; the minimum value and quantity use the same
                        // 0-prefix, two-decimal, dot formatting as product prices.
                        cmd.CommandText = "INSERT INTO Promocao(Codigo,DataIni,DataFim,ValMinimo,QtdMinima,Prazo) VALUES(@Codigo,@DataIni,@DataFim,@ValMinimo,@QtdMinima,'0')";
                        cmd.Parameters.AddWithValue("@Codigo", Convert.ToString(DataR.Rows[t].ItemArray.GetValue(0)));
                        cmd.Parameters.AddWithValue("@DataIni", Convert.ToString(DataR.Rows[t].ItemArray.GetValue(1)));
                        cmd.Parameters.AddWithValue("@DataFim", Convert.ToString(DataR.Rows[t].ItemArray.GetValue(2)));
                        cmd.Parameters.AddWithValue("@ValMinimo", Convert.ToDouble("0" + DataR.Rows[t].ItemArray.GetValue(3)).ToString("F").Replace(",", "."));
                        cmd.Parameters.AddWithValue("@QtdMinima", Convert.ToDouble("0" + DataR.Rows[t].ItemArray.GetValue(4)).ToString("F").Replace(",", "."));
                        cmd.ExecuteNonQuery();
                    }
                    tr.Commit();
                }
                Geral.FaseAtual = "Atualizando Promocoes";
                DataR = ds.Tables["CADPPR2"];
                Geral.Total = DataR.Rows.Count;
                Persistencia.ExecuteNoQuery("DELETE  FROM Prom_Produto");
                cmd = new System.Data.SQLite.SQLiteCommand(PedEletronico.Persistencia.cnn);
                using (SQLiteTransaction tr = Persistencia.cnn.BeginTransaction())
                {
                    for (int t = 0; t < DataR.Rows.Count; t++)
                    {
                        Geral.Atual = t;
                        cmd.Parameters.Clear();
                        cmd.CommandText = "INSERT INTO Prom_Produto(CodPromocao,CodProduto,Desconto) VALUES(@CodPromocao,@CodProduto,@Desconto)";
                        cmd.Parameters.AddWithValue("@CodPromocao", Convert.ToString(DataR.Rows[t].ItemArray.GetValue(0)));
                        cmd.Parameters.AddWithValue("@CodProduto", Convert.ToString(DataR.Rows[t].ItemArray.GetValue(1)));
                        cmd.Parameters.AddWithValue("@Desconto", Convert.ToDouble("0" + DataR.Rows[t].ItemArray.GetValue(2)).ToString("F").Replace(",", "."));
                        cmd.ExecuteNonQuery();
                    }
                    tr.Commit();
                }
                
                // Saved as dd/MM/yyyy text before limits are fetched, so a failure in the limit
                // refresh does not skip it.
                Persistencia.GravaConfig("W_DtAtualizacao", DateTime.Now.ToString("dd/MM/yyyy"));
                try
                {
                    // BuscarLimites sleeps five seconds per client while Tudo is still open, and
                    // its updates are part of what Tudo commits.
                    BuscarLimites();
                }
                catch
                {
                    Persistencia.ExecuteNoQuery("UPDATE Clientes set Limite_cli =899999.99,Compras_Cli =9999.99,Saldo_Cli =899999.99  where COALESCE(Saldo_Cli,0)=0");
                }               
                // Reached only when every phase and the limit refresh have returned.
                Tudo.Commit();
                
            }
            catch (Exception x)
            {
                // Sem Tudo, a falha veio antes de TMPClientes ser copiado nesta vez e nada foi apagado.
                // Dispose desfaz Tudo (Rollback falharia se a transação de uma fase já a desfez).
                if (Tudo != null)
                {
                    Tudo.Dispose();
                    // Clientes is then rebuilt from the snapshot, bringing back the client list
                    // that existed before this run.
                    Persistencia.ExecuteNoQuery("DELETE FROM Clientes");
                    Persistencia.ExecuteNoQuery("INSERT INTO Clientes(Cod_Cli,RazSocial_Cli,CNPJ_Cli,Limite_Cli,Status_Cli,Prazo_Cli,Condicao_cli,DescPrazo_Cli,Vendedor_Cli,LimiteDes_Cli) select Cod_Cli,RazSocial_Cli,CNPJ_Cli,Limite_Cli,Status_Cli,Prazo_Cli,Condicao_cli,DescPrazo_Cli,Vendedor_Cli,LimiteDes_Cli from TMPClientes");
                }
                Geral.Messa.Show(x.Message);
            }
        }
    }
}
