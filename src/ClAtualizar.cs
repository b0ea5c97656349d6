/*
 * Replaces the local SQLite catalogue with data pulled from a web service in one call to
 * Cadastros. It reads the registered CNPJs through Persistencia and asks the service for a
 * DataSet. It copies Clientes into TMPClientes, then under one outer transaction empties and
 * refills Produtos, Clientes, Promocao, Prom_Produto, Precos, CONDCLI, Restricoes and Planos in
 * that order. Each table has its own inner transaction, and rows are written through
 * PreparaInsert. A final SQL batch collapses CONDCLI, progress is published on Geral, and an
 * exception rolls the outer work back, restores Clientes from the copy and shows the message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Data;
using System.Data.SQLite;
using System.Net;
using System.Configuration;

namespace PedEletronico
{
    /// <summary>
    /// Classe responsavel pelas atualizações dos cadastros
    /// </summary>
    public class ClAtualizar
    {


        /// <summary>
        /// Holds the table of the current phase; Cadastros points it at a different table of ds
        /// before each phase, so each loop reads only its own rows.
        /// </summary>
        private DataTable DataR;
        /// <summary>
        /// DataSet returned by the single service call; phases look tables up by name, and a name
        /// that is not present yields null, which fails at the first Rows access and sends the run
        /// to the catch.
        /// </summary>
        private DataSet ds;
        //Função Construtora
        public ClAtualizar(string DirAtual)
        {

        }

        
        //Remove aspas e asteriscos do texto e, se informado, limita o seu tamanho.
        private string LimparTexto(string Texto, int Tamanho =0)
        {
            // Quotes and asterisks are removed before truncating, so the limit applies to the
            // cleaned text: "D'Agua*" with Tamanho 4 becomes "DAgua" and then "DAgu".
            Texto = Texto.Replace("'", "");
            Texto = Texto.Replace("*", "");
            // Tamanho 0 (the default) or a negative value means no limit; text already within the
            // limit is returned unchanged.
            if (Tamanho > 0)
            {
                if (Texto.Length > Tamanho) { Texto = Texto.Substring(0, Tamanho); }

            }
            return Texto;
        }

        //Prepara o comando de inclusão passando os valores como parâmetros.
        private void PreparaInsert(SQLiteCommand Cmd, string Tabela, string Colunas, params object[] Valores)
        {
            // One command is reused for every row: its parameters are cleared and renamed @p0..@pN
            // by position, so Valores must match Colunas in count and order. Three values for
            // table T and columns "a,b,c" give "INSERT INTO T(a,b,c) VALUES(@p0,@p1,@p2)".
            StringBuilder Parametros = new StringBuilder();
            Cmd.Parameters.Clear();
            for (int p = 0; p < Valores.Length; p++)
            {
                if (p > 0) { Parametros.Append(","); }
                Parametros.Append("@p" + p);
                // Every value is bound as a string through Convert.ToString, so null becomes an
                // empty string, and numbers follow the current culture unless the caller has
                // already formatted them.
                Cmd.Parameters.AddWithValue("@p" + p, Convert.ToString(Valores[p]));
            }
            // Tabela and Colunas go into the SQL text as given; only the values travel as
            // parameters.
            Cmd.CommandText = "INSERT INTO " + Tabela + "(" + Colunas + ") VALUES(" + Parametros.ToString() + ")";
        }

        public void Cadastros()
        {
        
            List<long> CNPJ;
            List<int> CodClientes = new List<int>();
            // Aberta depois da cópia de Clientes em TMPClientes: uma falha daí em diante desfaz todas as fases.
            SQLiteTransaction Tudo = null;
            try
            {

                // The CNPJ list is the only input sent to the service; when it is empty the run
                // stops in the else branch before anything is deleted.
                CNPJ = Persistencia.BuscaCNPJS();

                if (CNPJ.Count > 0)
                {
                    TordeRa.PeDados2 WebDados = new TordeRa.PeDados2();
                    // Reads the service URL and credentials from the executable's appSettings; a
                    // missing key yields a null element and a NullReferenceException, caught
                    // before any table is touched.
                    KeyValueConfigurationCollection Config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings;
                    WebDados.Url = Config["PeDados2"].Value;
                    WebDados.Credentials = new NetworkCredential(Config["UsuarioWS"].Value, Config["SenhaWS"].Value);
                    // Turns off the Expect: 100-continue handshake for HTTP requests in the
                    // process, so the request body is sent without waiting for an interim server
                    // reply.
                    ServicePointManager.Expect100Continue = false;
                    WebDados.Timeout = 720000;
                    // Every table the phases below read arrives in this one call, so the whole
                    // download finishes before any local table changes.
                    ds = WebDados.BuscarDadosGeral(CNPJ.ToArray());
                    
                    DataR = ds.Tables["CADPRO"];
                    // The copy is made before Tudo begins, so it is outside that transaction's
                    // rollback and is what the catch rebuilds Clientes from.
                    Persistencia.ExecuteNoQuery("DELETE FROM TMPClientes");
                    Persistencia.ExecuteNoQuery("INSERT INTO TMPClientes(Cod_Cli,RazSocial_Cli,CNPJ_Cli,Limite_Cli,Status_Cli,Condicao_Cli,Vendedor_Cli,TipoPrc_Cli,LimiteDes_Cli,CondPadrao_cli) select Cod_Cli,RazSocial_Cli,CNPJ_Cli,Limite_Cli,Status_Cli,Condicao_Cli,Vendedor_Cli,TipoPrc_Cli,LimiteDes_Cli,CondPadrao_cli from Clientes");
                    Tudo = Persistencia.cnn.BeginTransaction();
                    // Produtos is emptied inside Tudo, so a failure in any later phase brings the
                    // old products back with the rollback.
                    Persistencia.ExecuteNoQuery("DELETE FROM Produtos");

                    //Atualizando Produtos
                    Geral.FaseAtual = "Atualizando Produtos";
                    // Total and Atual are the phase's progress counters: Atual goes from 0 to
                    // Total - 1 and is set before each row is handled.
                    Geral.Total = DataR.Rows.Count;
                    // One command serves the whole phase; PreparaInsert rewrites its text and
                    // parameters for each row.
                    SQLiteCommand CmdProd = new SQLiteCommand(Persistencia.cnn);
                    // The inner commit closes the phase while Tudo is still open; the rows become
                    // permanent only when Tudo commits at the end.
                    using (SQLiteTransaction IntProd = Persistencia.cnn.BeginTransaction())
                    {
                        for (int i = 0; i < DataR.Rows.Count; i++)
                        {

                            Geral.Atual = i;

                            // Rows whose product code converts to an empty string are skipped, so
                            // Atual still advances without a row being inserted.
                            if (Convert.ToString(DataR.Rows[i].ItemArray.GetValue(0)) != "")
                            {
                                // Column 2 is cut to 150 characters while column 1 is only
                                // stripped; the barcode is left-padded with zeros to 13
                                // characters, so "789123" is stored as "0000000789123". Discount
                                // columns go through "0" + value, a parse and format "F" with
                                // commas swapped: in a comma-decimal culture 12,5 becomes "012,5",
                                // then 12.5, then "12,50" and finally "12.50", and an empty value
                                // becomes "0.00".
                                PreparaInsert(CmdProd, "Produtos", "CodProd_Prod,DescProd_Prod,NomeLab_prod,Un_Prod,CodBarra_Prod,Estoque_Prod,QtEmb_Prod,Desconto_Prod,QtdCaixa_Prod,Desconto1_Prod,Desconto2_Prod,Desconto3_Prod,Desconto4_Prod,Desconto5_Prod,Ramo_Prod,Composicao_Prod,DtValidade_prod",
                                              DataR.Rows[i].ItemArray.GetValue(0),
                                              LimparTexto(Convert.ToString(DataR.Rows[i].ItemArray.GetValue(1))),
                                              LimparTexto(Convert.ToString(DataR.Rows[i].ItemArray.GetValue(2)), 150),
                                              DataR.Rows[i].ItemArray.GetValue(3),
                                              Convert.ToString(DataR.Rows[i].ItemArray.GetValue(4)).PadLeft(13, Convert.ToChar("0")),
                                              DataR.Rows[i].ItemArray.GetValue(5),
                                              DataR.Rows[i].ItemArray.GetValue(6),
                                              Convert.ToDouble("0" + DataR.Rows[i].ItemArray.GetValue(7)).ToString("F").Replace(",", "."),
                                              DataR.Rows[i].ItemArray.GetValue(8),
                                              Convert.ToDouble("0" + DataR.Rows[i].ItemArray.GetValue(9)).ToString("F").Replace(",", "."),
                                              Convert.ToDouble("0" + DataR.Rows[i].ItemArray.GetValue(10)).ToString("F").Replace(",", "."),
                                              Convert.ToDouble("0" + DataR.Rows[i].ItemArray.GetValue(11)).ToString("F").Replace(",", "."),
                                              Convert.ToDouble("0" + DataR.Rows[i].ItemArray.GetValue(12)).ToString("F").Replace(",", "."),
                                              Convert.ToDouble("0" + DataR.Rows[i].ItemArray.GetValue(13)).ToString("F").Replace(",", "."),
                                              DataR.Rows[i].ItemArray.GetValue(14),
                                              DataR.Rows[i].ItemArray.GetValue(15),
                                              DataR.Rows[i].ItemArray.GetValue(16));
                                CmdProd.ExecuteNonQuery();
                            }
                        }
                        IntProd.Commit();
                    }
                    Geral.FaseAtual = "Atualizando Clientes";
                    // The table is switched and counted before Clientes is emptied, so a missing
                    // CADCLI fails here and leaves the clients in place.
                    DataR = ds.Tables["CADCLI"];
                    Geral.Total = DataR.Rows.Count;
                    // Clientes is emptied inside Tudo; TMPClientes still holds the previous rows
                    // for the catch.
                    Persistencia.ExecuteNoQuery("DELETE  FROM Clientes");
                    CmdProd = new SQLiteCommand(Persistencia.cnn);

                    using (SQLiteTransaction IntProd = Persistencia.cnn.BeginTransaction())
                    {
                        for (int i = 0; i < DataR.Rows.Count; i++)
                        {
                            // Each client code must convert to int; a non-numeric code throws
                            // here, before its row is inserted, and ends the whole run through the
                            // catch.
                            CodClientes.Add(Convert.ToInt32(DataR.Rows[i].ItemArray.GetValue(0)));
                            Geral.Atual = i;
                            // Column 3 (the CNPJ) goes through Geral.LimparCaracteres; the limit
                            // and balance columns only have commas swapped for dots, with no
                            // numeric parse, so "1500,75" is stored as "1500.75".
                            PreparaInsert(CmdProd, "Clientes", "Cod_Cli,RazSocial_Cli,Obs_Cli,CNPJ_Cli,Limite_Cli,Condicao_Cli,CondPadrao_cli,Status_cli,Regiao_cli,Vendedor_cli,Saldo_cli,DTALVARA_cli,DtAlvaraFunc_cli",
                                          DataR.Rows[i].ItemArray.GetValue(0),
                                          DataR.Rows[i].ItemArray.GetValue(1),
                                          LimparTexto(Convert.ToString(DataR.Rows[i].ItemArray.GetValue(2))),
                                          Geral.LimparCaracteres(Convert.ToString(DataR.Rows[i].ItemArray.GetValue(3))),
                                          Convert.ToString(DataR.Rows[i].ItemArray.GetValue(4)).Replace(",", "."),
                                          DataR.Rows[i].ItemArray.GetValue(5),
                                          DataR.Rows[i].ItemArray.GetValue(6),
                                          DataR.Rows[i].ItemArray.GetValue(7),
                                          DataR.Rows[i].ItemArray.GetValue(8),
                                          DataR.Rows[i].ItemArray.GetValue(9),
                                          Convert.ToString(DataR.Rows[i].ItemArray.GetValue(10)).Replace(",", "."),
                                          DataR.Rows[i].ItemArray.GetValue(11),
                                          DataR.Rows[i].ItemArray.GetValue(12));
                            CmdProd.ExecuteNonQuery();
                        }
                        IntProd.Commit();
                    }

                    Geral.FaseAtual = "Atualizando Promocoes";
                    DataR = ds.Tables["CADPPR1"];
                    Geral.Total = DataR.Rows.Count;
                    Persistencia.ExecuteNoQuery("DELETE  FROM Promocao");

                    CmdProd = new SQLiteCommand(Persistencia.cnn);

                    using (SQLiteTransaction IntProd = Persistencia.cnn.BeginTransaction())
                    {
                        for (int i = 0; i < DataR.Rows.Count; i++)
                        {
                            Geral.Atual = i;
                            // Only the code, description, both dates and the minimum value come
                            // from the row; QtdMinima and Prazo are written as "0" for every
                            // promotion.
                            PreparaInsert(CmdProd, "Promocao", "Codigo,Descricao,DataIni,DataFim,ValMinimo,QtdMinima,Prazo",
                                          DataR.Rows[i].ItemArray.GetValue(0),
                                          LimparTexto(Convert.ToString(DataR.Rows[i].ItemArray.GetValue(1))),
                                          DataR.Rows[i].ItemArray.GetValue(2),
                                          DataR.Rows[i].ItemArray.GetValue(3),
                                          Convert.ToDouble("0" + DataR.Rows[i].ItemArray.GetValue(4)).ToString("F").Replace(",", "."),
                                          "0",
                                          "0");
                            CmdProd.ExecuteNonQuery();
                        }
                        // After the downloaded promotions, one extra row with code and description
                        // "GERAL" is added, dated today at both ends with a zero minimum; the next
                        // phase points the '9999' product entries at it.
                        PreparaInsert(CmdProd, "Promocao", "Codigo,Descricao,DataIni,DataFim,ValMinimo,QtdMinima,Prazo",
                                      "GERAL",
                                      "GERAL",
                                      DateTime.Now.ToString("dd/MM/yyy"),
                                      DateTime.Now.ToString("dd/MM/yyy"),
                                      0,
                                      "0",
                                      "0");
                        CmdProd.ExecuteNonQuery();
                        IntProd.Commit();

                    }
                    // The phase name is reused, so progress shows a single promotions step across
                    // two tables.
                    Geral.FaseAtual = "Atualizando Promocoes";
                    DataR = ds.Tables["CADPPR2"];
                    Geral.Total = DataR.Rows.Count;

                    Persistencia.ExecuteNoQuery("DELETE  FROM Prom_Produto");
                    CmdProd = new SQLiteCommand(Persistencia.cnn);
                    using (SQLiteTransaction IntProd = Persistencia.cnn.BeginTransaction())
                    {
                        for (int i = 0; i < DataR.Rows.Count; i++)
                        {
                            Geral.Atual = i;
                            // Reads column 0, column 2 and columns 4 to 12, skipping columns 1 and
                            // 3; the quantities are parsed as int after a "0" prefix, so an empty
                            // value becomes 0 and "15" becomes "015" and then 15.
                            PreparaInsert(CmdProd, "Prom_Produto", "CodProduto,CodPromocao,TipoProm,QtdIni,QtdFim,Desconto,DescFin,Preco,TipoPrecoDesc,DtIni_ppo,DtFim_ppo",
                                          DataR.Rows[i].ItemArray.GetValue(0),
                                          DataR.Rows[i].ItemArray.GetValue(2),
                                          DataR.Rows[i].ItemArray.GetValue(4),
                                          Convert.ToInt32("0" + DataR.Rows[i].ItemArray.GetValue(5)).ToString(),
                                          Convert.ToInt32("0" + DataR.Rows[i].ItemArray.GetValue(6)).ToString(),
                                          Convert.ToDouble("0" + DataR.Rows[i].ItemArray.GetValue(7)).ToString("F").Replace(",", "."),
                                          Convert.ToDouble("0" + DataR.Rows[i].ItemArray.GetValue(8)).ToString("F").Replace(",", "."),
                                          Convert.ToDouble("0" + DataR.Rows[i].ItemArray.GetValue(9)).ToString("F").Replace(",", "."),
                                          DataR.Rows[i].ItemArray.GetValue(10),
                                          DataR.Rows[i].ItemArray.GetValue(11),
                                          DataR.Rows[i].ItemArray.GetValue(12));
                            CmdProd.ExecuteNonQuery();
                        }
                        // Clears the last row's @p0..@p10 before the command is reused for a
                        // statement with no parameters.
                        CmdProd.Parameters.Clear();
                        // Runs after all inserts of the phase and inside its transaction: entries
                        // tied to promotion '9999' are moved to the 'GERAL' promotion created in
                        // the previous phase.
                        CmdProd.CommandText = "UPDATE Prom_Produto set CodPromocao ='GERAL' where CodPromocao ='9999'";
                        CmdProd.ExecuteNonQuery();
                        IntProd.Commit();
                    }


                    Geral.FaseAtual = "Atualizando Precos";
                    DataR = ds.Tables["CADPPRECO"];
                    Geral.Total = DataR.Rows.Count;
                    Persistencia.ExecuteNoQuery("DELETE  FROM Precos");
                    CmdProd = new SQLiteCommand(Persistencia.cnn);
                    using (SQLiteTransaction IntProd = Persistencia.cnn.BeginTransaction())
                    {
                        for (int i = 0; i < DataR.Rows.Count; i++)
                        {

                            Geral.Atual = i;
                            // Every price column from 2 to 11 goes through the same "0" + value
                            // parse and "F" formatting, so an empty price becomes "0.00".
                            PreparaInsert(CmdProd, "Precos", "CodProduto_pre,Regiao_pre,PVenda_pre,PVenda1_pre,PVenda2_pre,PVenda3_pre,PVenda4_pre,PVenda5_pre,PVenda6_pre,PVenda7_pre,PrecoFabrica_pre,DescMax_pre",
                                          DataR.Rows[i].ItemArray.GetValue(0),
                                          DataR.Rows[i].ItemArray.GetValue(1),
                                          Convert.ToDouble("0" + DataR.Rows[i].ItemArray.GetValue(2)).ToString("F").Replace(",", "."),
                                          Convert.ToDouble("0" + DataR.Rows[i].ItemArray.GetValue(3)).ToString("F").Replace(",", "."),
                                          Convert.ToDouble("0" + DataR.Rows[i].ItemArray.GetValue(4)).ToString("F").Replace(",", "."),
                                          Convert.ToDouble("0" + DataR.Rows[i].ItemArray.GetValue(5)).ToString("F").Replace(",", "."),
                                          Convert.ToDouble("0" + DataR.Rows[i].ItemArray.GetValue(6)).ToString("F").Replace(",", "."),
                                          Convert.ToDouble("0" + DataR.Rows[i].ItemArray.GetValue(7)).ToString("F").Replace(",", "."),
                                          Convert.ToDouble("0" + DataR.Rows[i].ItemArray.GetValue(8)).ToString("F").Replace(",", "."),
                                          Convert.ToDouble("0" + DataR.Rows[i].ItemArray.GetValue(9)).ToString("F").Replace(",", "."),
                                          Convert.ToDouble("0" + DataR.Rows[i].ItemArray.GetValue(10)).ToString("F").Replace(",", "."),
                                          Convert.ToDouble("0" + DataR.Rows[i].ItemArray.GetValue(11)).ToString("F").Replace(",", "."));
                            CmdProd.ExecuteNonQuery();
                        }
                        // Every product query of Persistencia filters on Preco_Prod > 0.
                        CmdProd.Parameters.Clear();
                        // Copies PVenda_pre into each product within the same inner transaction; a
                        // product with no Precos row gets 0, and for a product with rows for
                        // several regions the scalar subquery takes the first row SQLite returns.
                        CmdProd.CommandText = "UPDATE Produtos SET Preco_Prod = COALESCE((SELECT PVenda_pre FROM Precos WHERE CodProduto_pre = CodProd_Prod), 0)";
                        CmdProd.ExecuteNonQuery();
                        IntProd.Commit();
                    }

                    Geral.FaseAtual = "Atualizando Condicoes";
                    DataR = ds.Tables["CADCONDCLI"];
                    Geral.Total = DataR.Rows.Count;
                    Persistencia.ExecuteNoQuery("DELETE  FROM CONDCLI");
                    CmdProd = new SQLiteCommand(Persistencia.cnn);
                    using (SQLiteTransaction IntProd = Persistencia.cnn.BeginTransaction())
                    {
                        for (int i = 0; i < DataR.Rows.Count; i++)
                        {
                            Geral.Atual = i;
                            // Column 7 of the row is not read; AltPreco_cci takes column 8. QtdIni
                            // and QtdFim are parsed as int and both discounts are formatted as
                            // decimals.
                            PreparaInsert(CmdProd, "CONDCLI", "CodCli_cci,CodProd_cci,Prioridade_cci,Desconto_cci,DescFin_cci,QtdIni_cci,QtdFim_cci,AltPreco_cci",
                                          DataR.Rows[i].ItemArray.GetValue(0),
                                          DataR.Rows[i].ItemArray.GetValue(1),
                                          DataR.Rows[i].ItemArray.GetValue(2),
                                          Convert.ToDouble("0" + DataR.Rows[i].ItemArray.GetValue(3)).ToString("F").Replace(",", "."),
                                          Convert.ToDouble("0" + DataR.Rows[i].ItemArray.GetValue(4)).ToString("F").Replace(",", "."),
                                          Convert.ToInt32("0" + DataR.Rows[i].ItemArray.GetValue(5)).ToString(),
                                          Convert.ToInt32("0" + DataR.Rows[i].ItemArray.GetValue(6)).ToString(),
                                          DataR.Rows[i].ItemArray.GetValue(8));
                            CmdProd.ExecuteNonQuery();

                        }
                        IntProd.Commit();
                    }


                    Geral.FaseAtual = "Atualizando Restricoes";
                    DataR = ds.Tables["CADRESTRI"];
                    Geral.Total = DataR.Rows.Count;

                    Persistencia.ExecuteNoQuery("DELETE  FROM Restricoes");

                    CmdProd = new SQLiteCommand(Persistencia.cnn);
                    using (SQLiteTransaction IntProd = Persistencia.cnn.BeginTransaction())
                    {
                        for (int i = 0; i < DataR.Rows.Count; i++)
                        {
                            
                            Geral.Atual = i;
                            // Restrictions are copied as they arrive, four columns with no
                            // conversion beyond the string binding.
                            PreparaInsert(CmdProd, "Restricoes", "CodCli_rest,codPlano_rest,CodProd_rest,tipo_rest", DataR.Rows[i].ItemArray.GetValue(0), DataR.Rows[i].ItemArray.GetValue(1), DataR.Rows[i].ItemArray.GetValue(2), DataR.Rows[i].ItemArray.GetValue(3));
                            CmdProd.ExecuteNonQuery();
                        }
                        IntProd.Commit();
                    }

                    Geral.FaseAtual = "Atualizando Planos";
                    DataR = ds.Tables["CADPLANOS"];
                    Geral.Total = DataR.Rows.Count;

                    Persistencia.ExecuteNoQuery("DELETE  FROM Planos");

                    CmdProd = new SQLiteCommand(Persistencia.cnn);
                    string NomePlano = "";
                    using (SQLiteTransaction IntProd = Persistencia.cnn.BeginTransaction())
                    {
                        for (int i = 0; i < DataR.Rows.Count; i++)
                        {
                            NomePlano = Convert.ToString(DataR.Rows[i].ItemArray.GetValue(1));
                            // A description containing "TB" is cut just before its first "TB":
                            // "VAREJO TB1" becomes "VAREJO " and "TB5" becomes an empty string,
                            // while descriptions without "TB" pass unchanged.
                            if (NomePlano.Contains("TB")){
                                NomePlano = NomePlano.Substring(0, NomePlano.IndexOf("TB")).Replace("TB", "");}
                            
                            Geral.Atual = i;
                            // The CNPJ in column 5 is cleaned through Geral.LimparCaracteres like
                            // the client CNPJ; the minimum value and column 4 use the "0" + parse
                            // formatting.
                            PreparaInsert(CmdProd, "Planos", "CodPla_pla,Descricao_pla,VlMinimo_pla,ColPreco_pla,AcDesc_pla,CNPJ_pla",
                                          DataR.Rows[i].ItemArray.GetValue(0),
                                          NomePlano,
                                          Convert.ToDouble("0" + DataR.Rows[i].ItemArray.GetValue(2)).ToString("F").Replace(",", "."),
                                          DataR.Rows[i].ItemArray.GetValue(3),
                                          Convert.ToDouble("0" + DataR.Rows[i].ItemArray.GetValue(4)).ToString("F").Replace(",", "."),
                                          Geral.LimparCaracteres(Convert.ToString(DataR.Rows[i].ItemArray.GetValue(5))));
                            CmdProd.ExecuteNonQuery();

                        }
                        IntProd.Commit();
                    }





                    // The batch runs after the last inner commit but still under Tudo, so a
                    // failure here also undoes every phase. It first stores in temp the lowest
                    // Prioridade_cci for each client and product (as codigo, valor1, valor2). It
                    // then stores in TMPCONDCLI one row per client, product, priority, quantity
                    // range and AltPreco, with the highest of each discount. Finally it rebuilds
                    // condcli from TMPCONDCLI, keeping only rows at that lowest priority; the left
                    // join with "codigo is not null" acts as an inner join.
                    CmdProd.Parameters.Clear();
                    CmdProd.CommandText = " delete from temp; \r\n  " +
                                          " insert into temp " +
                                          " select codcli_cci,codprod_cci,MIN(Prioridade_cci) from condcli " +
                                          " group by codcli_cci,codprod_cci; " +
                                          " delete from TMPCONDCLI; " +
                                          " insert into TMPCONDCLI " +
                                          " select CodCli_cci,CodProd_cci,Prioridade_cci,MAX(Desconto_cci),MAX(DescFin_cci),QtdIni_cci,QtdFim_cci,AltPreco_cci  from condcli " +
                                          " group by CodCli_cci,CodProd_cci,Prioridade_cci,QtdIni_cci,QtdFim_cci,AltPreco_cci; " +
                                          " delete from condcli; " +
                                          " insert into condcli " +
                                          " select tmpcondcli.* from tmpcondcli " +
                                          " left join temp on codigo = codcli_cci and valor1 = codprod_cci and valor2 = prioridade_cci " +
                                          " where codigo is not null ";
                    // Example: for client 5 and product 10 with priorities 1 and 2, only the
                    // priority 1 rows survive; two priority 1 rows with the same range and
                    // discounts 3.00 and 5.00 collapse into one row with 5.00.
                    CmdProd.ExecuteNonQuery();
                    // Only this commit makes the work of every phase permanent.
                    Tudo.Commit();

                }
                else
                {
                    // When no CNPJ is registered nothing is deleted or copied; the user is only
                    // told to register one first.
                    Geral.Messa.Show("O servidor não pode realiza a sua solicitação!\nPor favor, realize o cadastro do CNPJ do seu estabelecimento previamente para em seguida, atualização da primeira geração de carga.");
                }
            }
            catch(Exception Ex)
            {
                // Sem Tudo, a falha veio antes de TMPClientes ser copiado nesta vez e nada foi apagado.
                // Dispose desfaz Tudo (Rollback falharia se a transação de uma fase já a desfez).
                if (Tudo != null)
                {
                    // The restore runs after the dispose, outside any transaction, and refills
                    // only the ten columns held in TMPClientes.
                    Tudo.Dispose();
                    Persistencia.ExecuteNoQuery("DELETE FROM Clientes");
                    Persistencia.ExecuteNoQuery("INSERT INTO Clientes(Cod_Cli,RazSocial_Cli,CNPJ_Cli,Limite_Cli,Status_Cli,Condicao_Cli,Vendedor_Cli,TipoPrc_Cli,LimiteDes_Cli,CondPadrao_cli) select Cod_Cli,RazSocial_Cli,CNPJ_Cli,Limite_Cli,Status_Cli,Condicao_Cli,Vendedor_Cli,TipoPrc_Cli,LimiteDes_Cli,CondPadrao_cli from TMPClientes");
                }
                // The message is shown on every failure, whether or not Tudo had been opened.
                Geral.Messa.Show(Ex.Message);
            }
        }
    }
}
