/*
 * Reads and writes a local SQLite database that holds customers, products, promotions, orders and
 * settings, and turns result rows into Cliente, ProdPedido, Pedido and ProdPromocao objects. Every
 * method shares one static connection, one command and one reader, so parameters left on the
 * command carry over to the next call, and each reader must be closed before the next statement
 * runs. Methods that bind parameters clear the old ones first. ExecuteNoQuery, and the error path
 * of GravaConfig, replace the shared command. Orders are written by GravarPedido and read back by
 * BuscarPedidos and BuscarPedido, which parse the stored creation date text back into a DateTime.
 */
using System;

using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SQLite;
using System.Data;
using PedEletronico.TordeRa;
using System.ServiceModel;

using PedEletronico;
using System.Security.AccessControl;

namespace PedEletronico
{
    public static class Persistencia
    {
        /// <summary>
        /// The one connection used by every method, opened when the class is first used and
        /// replaced by Connectar when it is no longer open.
        /// </summary>
        public static SQLiteConnection cnn;
        /// <summary>
        /// The shared command. Its Parameters collection persists between calls, so a method that
        /// binds parameters must clear them before adding its own.
        /// </summary>
        static SQLiteCommand Commando;
        /// <summary>
        /// The reader from the most recent query. Most methods close it in a finally block, so the
        /// next command on the same connection can run.
        /// </summary>
        static SQLiteDataReader DatR;
        /// <summary>
        /// Cache for the cross-promotion best offers. CarregarMelhoresGeral fills it and
        /// BuscarMelhorProdutosProm removes excluded codes from it, so it lasts for the life of the
        /// process.
        /// </summary>
        static List<ProdPedido> lstMelhores = new List<ProdPedido>();
        /// <summary>
        /// Runs once, before the first member of the class is used. An exception thrown here
        /// reaches callers wrapped in a TypeInitializationException, and the class stays unusable
        /// for the rest of the process.
        /// </summary>
        static Persistencia()
        {
            try
            {
                cnn = new SQLiteConnection("Provider=c:\\LORREMEX\\SYSTEM.Data.SQLite;Data Source=C:\\LORREMEX\\Lorremex.s3db");
                cnn.Open();
                Commando = new SQLiteCommand();
                Commando.Connection = cnn;
            }
            catch (Exception ex)
            {
                // Rethrows with the current directory and the database file name appended to the
                // original message. The original exception object and its stack trace are not
                // kept.
                throw new Exception(ex.Message + "Data Source=" + System.Environment.CurrentDirectory + "\\Lorremex.s3db");
            }
        }

        public static DataTable BuscarRamo()
        {
            DataTable tb = new DataTable();
            tb.Columns.Add("Ramo_prod", typeof(string));
            DataRow row = tb.NewRow();
            row[0] = "TODOS";
            tb.Rows.Add(row);
            try
            {
                // DISTINCT runs on the folded value, so all six variant spellings produce one row.
                // For example, 'MED. SIMILAR' and 'MED.GENERICO' together give one
                // "GENERICO/SIMILAR" row.
                Commando.CommandText = "SELECT Distinct CASE WHEN Ramo_prod in('MED.GENERICO','MED. SIMILAR','MED.GENERICOIMPORTADO','MED.SIMILARIMPORTADO','MED.GENERICO IMPORTADO','MED.SIMILAR IMPORTADO') THEN 'GENERICO/SIMILAR' ELSE Ramo_Prod END as Ramo_Prod FROM Produtos";
                DatR = Commando.ExecuteReader();
                while (DatR.Read())
                {
                    row = tb.NewRow();
                    row[0] = Convert.ToString(DatR.GetValue(0));
                    tb.Rows.Add(row);
                }
                return tb;
            }
            catch
            {
                return tb;
            }
            finally
            {
                DatR.Close();
            }
        }

        /// <summary>
        /// Recreates the connection and the shared command only when the current connection is not
        /// open. Any parameters bound to the old command are lost.
        /// </summary>
        public static void Connectar()
        {
            if (cnn.State != ConnectionState.Open)
            {
                cnn = new SQLiteConnection("Provider=c:\\LORREMEX\\SYSTEM.Data.SQLite;Data Source=C:\\LORREMEX\\Lorremex.s3db");
                cnn.Open();
                Commando = new SQLiteCommand();
                Commando.Connection = cnn;
            }
        }

        /// <summary>
        /// Collects column 2 of every Clientes row by position, since the query is SELECT *. Errors
        /// reach the caller, and the reader is still closed.
        /// </summary>
        public static List<Int64> BuscaCNPJS()
        {
            try
            {
                List<Int64> lst = new List<long>();
                DatR = ExecuteQuery("SELECT * FROM Clientes");
                while (DatR.Read())
                {
                    // The "0" prefix turns an empty value into 0. For example, "" becomes "0" and
                    // gives 0, while "12345678000190" gives 12345678000190. Text that is not
                    // digits throws.
                    lst.Add(Convert.ToInt64("0" + DatR.GetString(2)));
                }
                return lst;
            }
            finally
            {
                DatR.Close();
            }
        }

        /// <summary>
        /// Sets only the CommandText, so parameters added before the call are kept and used by the
        /// query. An error reaches the caller.
        /// </summary>
        public static SQLiteDataReader ExecuteQuery(string Comando)
        {
            Commando.CommandText = Comando;
            DatR = Commando.ExecuteReader();

            return DatR;
        }
        /// <summary>
        /// Runs a statement that returns no rows, on a new command that replaces the shared one.
        /// Parameters bound earlier are therefore dropped, and the SQL must be complete text.
        /// </summary>
        public static void ExecuteNoQuery(string Comando)
        {
            // The state is checked once. The method waits one second and then runs, whatever the
            // state is afterwards.
            if (cnn.State == ConnectionState.Executing)
            {
                System.Threading.Thread.Sleep(1000);
            }
            Commando = new SQLiteCommand();
            Commando.Connection = cnn;
            Commando.CommandText = Comando;
            Commando.ExecuteNonQuery();
        }

        /// <summary>
        /// Looks up a customer code by CNPJ. It returns the first match as text, or "0" when no row
        /// matches.
        /// </summary>
        public static string BuscaCliente(string Cnpj)
        {
            try
            {
                Commando.Parameters.Clear();
                // Left-pads with zeros to 14 characters, so "123" is stored as "00000000000123".
                // Longer input is kept unchanged.
                Commando.Parameters.AddWithValue("@Cnpj", Cnpj.PadLeft(14, Convert.ToChar("0")));
                Commando.CommandText = "SELECT Cod_Cli FROM Clientes where CNPJ_Cli=@Cnpj";
                DatR = Commando.ExecuteReader();
                if (DatR.HasRows)
                {
                    DatR.Read();
                    return Convert.ToString(DatR.GetValue(0));
                }
                else return "0";
            }
            finally
            {
                DatR.Close();
            }
        }

        /// <summary>
        /// Returns Cod_Cli of the first row the unfiltered query yields, or 0 when Clientes is
        /// empty.
        /// </summary>
        public static int BuscaCodCliPrinc()

        {
            try
            {
                Commando.CommandText = "SELECT Cod_Cli FROM Clientes";
                DatR = Commando.ExecuteReader();
                if (DatR.HasRows)
                {
                    DatR.Read();
                    return Convert.ToInt32(DatR.GetValue(0));
                }
                else return 0;
            }
            finally
            {
                DatR.Close();
            }
        }
        /// <summary>
        /// Returns "Prazo;Condicao" for the customer, in the reverse of the SELECT order. For
        /// example, Prazo 30 and Condicao "A" give "30;A". It returns an empty string when the code
        /// is not found.
        /// </summary>
        public static string GetPrazoCliente(int Codigo)
        {
            try
            {
                Commando.CommandText = "SELECT Condicao_Cli,Prazo_Cli FROM Clientes WHERE Cod_Cli =" + Codigo;
                DatR = Commando.ExecuteReader();
                if (DatR.HasRows)
                {
                    DatR.Read();
                    return Convert.ToString(DatR.GetValue(1)) + ";" + Convert.ToString(DatR.GetValue(0));

                }
                else return "";
            }
            finally
            {
                DatR.Close();
            }
        }

        /// <summary>
        /// Loads every customer into a list. Any error, including a failed conversion on one row,
        /// discards all rows read so far and returns an empty list.
        /// </summary>
        public static List<Cliente> BuscaClientes()
        {
            try
            {
                
                List<Cliente> lst = new List<Cliente>();
                Cliente Cli = new Cliente();
                Commando.CommandText = "select cod_cli,RazSocial_cli,Cnpj_cli,COALESCE(Limite_cli,0.00),Status_cli,Condicao_cli,Prazo_Cli,DescPrazo_cli,Vendedor_cli,TipoPrc_cli,LimiteDes_Cli,COALESCE(Compras_Cli,0.00),COALESCE(Saldo_Cli,999999.99) FROM Clientes";
                DatR = Commando.ExecuteReader();
                while (DatR.Read())
                {
                    Cli = new Cliente();
                    // Prefixing "0" makes a null value read as 0. For example, DBNull gives "0"
                    // and then 0, while 57 gives "057" and then 57.
                    Cli.Codigo = Convert.ToInt32("0" + DatR.GetValue(0));
                    Cli.RazSocial = Convert.ToString(DatR.GetValue(1));
                    Cli.Cnpj = DatR.GetString(2);
                    Cli.Limite = Convert.ToDouble("0" + DatR.GetValue(3));
                    Cli.Status = Convert.ToString(DatR.GetValue(4));
                    // Condicao is taken from DescPrazo_cli (column 7). CondCli below joins
                    // Prazo_Cli and Condicao_cli as "Prazo|Condicao", for example "30|A".
                    Cli.Condicao = Convert.ToString(DatR.GetValue(7));
                    Cli.TipoPrc = Convert.ToByte("0" + DatR.GetValue(9));
                    Cli.CondCli = Convert.ToString(DatR.GetValue(6)) + "|" + Convert.ToString(DatR.GetValue(5));
                    Cli.Compras = Convert.ToDouble(DatR.GetValue(11));
                    Cli.Saldo= Convert.ToDouble(DatR.GetValue(12));
                    // Only an exact match of this balance value copies it into Limite. Any other
                    // balance leaves the limit read from the table.
                    if (Cli.Saldo==899999.99)
                    
                        Cli.Limite = 899999.99;
                    
                    lst.Add(Cli);
                }
                return lst;
            }
            catch
            {
                return new List<Cliente>();
            }
            finally
            {
                DatR.Close();
            }
        }


        /// <summary>
        /// Inserts a customer row that holds only the zero-padded CNPJ. An empty CNPJ returns "1"
        /// without touching the database.
        /// </summary>
        public static string GravaCNPJCliente(string Cnpj)
        {
            try
            {
                if (Cnpj=="")
                    return "1";
                Commando.Parameters.Clear();
                Commando.Parameters.AddWithValue("@Cnpj", Cnpj.PadLeft(14, Convert.ToChar("0")));
                Commando.CommandText = "INSERT INTO Clientes(CNPJ_CLi) VALUES(@Cnpj)";
                // An INSERT yields no result rows, so after a successful insert HasRows is false
                // and the method returns "0". An error reaches the caller.
                DatR = Commando.ExecuteReader();
                if (DatR.HasRows)
                {
                    DatR.Read();
                    return Convert.ToString(DatR.GetValue(0));
                }
                else return "0";
            }
            finally
            {
                DatR.Close();
            }
        }
        
        /// <summary>
        /// Deletes every customer with the zero-padded CNPJ. As with the insert, a DELETE yields no
        /// rows, so success returns "0".
        /// </summary>
        public static string ExcluirCliente(string CNPJ)
        {
            try
            {
                Commando.Parameters.Clear();
                Commando.Parameters.AddWithValue("@Cnpj", CNPJ.PadLeft(14, Convert.ToChar("0")));
                Commando.CommandText = "DELETE  FROM Clientes WHERE CNPJ_CLI=@Cnpj";
                DatR = Commando.ExecuteReader();
                if (DatR.HasRows)
                {
                    DatR.Read();
                    return Convert.ToString(DatR.GetValue(0));
                }
                else return "0";
            }
            finally
            {
                DatR.Close();
            }
        }

        /// <summary>
        /// Finds a product by barcode, padded to 13 digits, among rows with a positive price. When
        /// nothing matches, the caller gets a new ProdPedido with none of these fields set.
        /// </summary>
        public static ProdPedido  BuscarProduto(string Ean)
        {
            Commando.Parameters.Clear();
            Commando.Parameters.AddWithValue("@Ean", Ean.PadLeft(13, Convert.ToChar("0")));
            DatR = ExecuteQuery("SELECT * FROM Produtos WHERE CodBarra_Prod=@Ean and Preco_Prod>0");
            ProdPedido Prod = new ProdPedido();
            // Columns are read by position from SELECT *: 0 code, 1 description, 2 price, 5
            // barcode and 6 unit. Reordering the table's columns changes what lands in each field.
            if (DatR.HasRows)
            {
                DatR.Read();
                Prod.Codigo = DatR.GetString(0);
                Prod.Descricao = DatR.GetString(1);
                Prod.Un = DatR.GetString(6);
                Prod.Ean = Convert.ToUInt64(DatR.GetValue(5));
                Prod.Valor = Convert.ToDouble(DatR.GetValue(2));
            }
            DatR.Close();
            return Prod;
        }

        /// <summary>
        /// Lists all products with a positive price, ordered by description, each flagged for
        /// whether it appears in any promotion.
        /// </summary>
        public static List<ProdPedido> BuscarProdutos()
        {
            try
            {
                List<ProdPedido> lst = new List<ProdPedido>();
                // The LEFT JOIN keeps products without a promotion, giving CodProduto 0. DISTINCT
                // collapses a product listed in several promotions into one row, because the
                // selected columns are identical.
                DatR = ExecuteQuery("SELECT DISTINCT CodProd_Prod,DescProd_Prod,Preco_Prod,Desconto_Prod,Estoque_Prod,CodBarra_Prod,UN_Prod,QtEmb_Prod,Repasse_Prod,NomeLab_prod,CASE WHEN Ramo_prod in('MED.GENERICO','MED. SIMILAR','MED.GENERICOIMPORTADO','MED.SIMILARIMPORTADO','MED.GENERICO IMPORTADO','MED.SIMILAR IMPORTADO') THEN 'GENERICO/SIMILAR' ELSE Ramo_Prod END as Ramo_Prod,COALESCE(CodProduto,0) FROM Produtos LEFT JOIN Prom_Produto ON Prom_Produto.CodProduto = Produtos.CodProd_Prod where Preco_Prod>0 Order by DescProd_Prod");
                ProdPedido Prod = new ProdPedido();
                while (DatR.Read())
                {
                    // Each row has its own try block, so a row whose conversion throws is skipped
                    // and the rest are still returned. For example, a non-numeric barcode makes
                    // Convert.ToUInt64 throw.
                    try
                    {
                        Prod = new ProdPedido();
                        Prod.Codigo = DatR.GetString(0);
                        Prod.Descricao = DatR.GetString(1);
                        // Un takes column 9, which in this select list is NomeLab_prod.
                        Prod.Un = DatR.GetString(9);
                        Prod.Ean = Convert.ToUInt64(DatR.GetValue(5));
                        Prod.Valor = Convert.ToDouble(DatR.GetValue(2));
                        Prod.Estoque = Convert.ToInt32(DatR.GetValue(4));
                        Prod.Desconto =Convert.ToDouble(DatR.GetValue(3));
                        Prod.Repasse = Convert.ToDouble("0" + DatR.GetValue(8));
                        // Price after the product discount, Valor × (1 − Desconto/100). For
                        // example, 20.00 at 15 percent gives 20 − 3 = 17.00.
                        Prod.PVenda2 = Prod.Valor - Prod.Valor * (Prod.Desconto / 100);
                        Prod.PMaximo3 = Convert.ToDouble("0" + DatR.GetValue(7));
                        Prod.Ramo = Convert.ToString(DatR.GetValue(10));
                        // A non-zero joined CodProduto means a Prom_Produto row exists, so the
                        // product is marked as in promotion.
                        Prod.InPromocao = (Convert.ToInt32("0" + DatR.GetValue(11)) != 0);
                        lst.Add(Prod);
                    }
                    catch (Exception)
                    { }
                }
                return lst;
            }
            catch (Exception)
            {
                return new List<ProdPedido>();
            }
            finally
            {
                DatR.Close();
            }
        }
        /// <summary>
        /// Lists the products of one promotion. A null code is bound as an empty string. Errors
        /// reach the caller after the reader is closed.
        /// </summary>
        public static List<ProdPedido> BuscarProdutosProm(string CodPromocao)
        {
            List<ProdPedido> lst = new List<ProdPedido>();
            Commando.Parameters.Clear();
            Commando.Parameters.AddWithValue("@CodPromocao", CodPromocao ?? "");
            // The WHERE test on CodPromocao, a column of the joined table, drops products without
            // a promotion row, so only members of this promotion remain. The discount comes from
            // the Desconto column rather than Desconto_Prod.
            DatR = ExecuteQuery("SELECT DISTINCT CodProd_Prod,DescProd_Prod,Preco_Prod,COALESCE(Desconto,0),Estoque_prod,CodBarra_Prod,Un_Prod,QtEmb_Prod,Repasse_Prod,NomeLab_prod,COALESCE(CodProduto,0) FROM Produtos LEFT JOIN Prom_Produto ON Prom_Produto.CodProduto = Produtos.CodProd_Prod WHERE CodPromocao =@CodPromocao and Preco_Prod>0 Order by DescProd_Prod");
            ProdPedido Prod = new ProdPedido();
            try
            {
                while (DatR.Read())
                {
                    Prod = new ProdPedido();
                    Prod.Codigo = DatR.GetString(0);
                    Prod.Descricao = DatR.GetString(1);
                    Prod.Un = DatR.GetString(9);
                    Prod.Ean = Convert.ToUInt64(DatR.GetValue(5));
                    Prod.Valor = Convert.ToDouble(DatR.GetValue(2));
                    Prod.Estoque = Convert.ToInt32(DatR.GetValue(4));
                    Prod.Desconto = Convert.ToDouble(DatR.GetValue(3));
                    Prod.Repasse = Convert.ToDouble("0" + DatR.GetValue(8));
                    Prod.PVenda2 = Prod.Valor - Prod.Valor * (Prod.Desconto / 100);
                    Prod.PMaximo3 = Convert.ToDouble("0" + DatR.GetValue(7));
                    Prod.InPromocao = (Convert.ToInt32("0" + DatR.GetValue(10)) != 0);
                    lst.Add(Prod);
                }
            }
            finally
            {
                DatR.Close();
            }
            // The three stock tests do not overlap and together cover every value: above 10 sets
            // Est1, 1 to 10 sets Est3, and 0 or less sets Est2.
            Geral.UpdateAll<ProdPedido>(lst,i => i.Estoque > 10,b => b.Imagem = Properties.Resources.Est1);
            Geral.UpdateAll<ProdPedido>(lst,i => i.Estoque > 0 && !(i.Estoque > 10),b => b.Imagem = Properties.Resources.Est3);
            Geral.UpdateAll<ProdPedido>(lst,i => i.Estoque <= 0,b => b.Imagem = Properties.Resources.Est2);
            return lst;
        }

        /// <summary>
        /// Binds each comma-separated code as its own parameter on the shared command and returns
        /// the placeholder list for an IN clause. It must run after Parameters.Clear and before the
        /// query executes.
        /// </summary>
        private static string ParametrosExcessoes(string Excessoes)
        {
            List<string> nomes = new List<string>();
            // Empty entries are dropped and each code is trimmed. For example, "12, 34,,56" binds
            // @Excessao0="12", @Excessao1="34" and @Excessao2="56", and returns
            // "@Excessao0,@Excessao1,@Excessao2". Null or empty input returns an empty string.
            string[] itens = (Excessoes ?? "").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < itens.Length; i++)
            {
                string nome = "@Excessao" + i;
                Commando.Parameters.AddWithValue(nome, itens[i].Trim());
                nomes.Add(nome);
            }
            return string.Join(",", nomes);
        }

        /// <summary>
        /// Loads up to 50 promotional products in stock, from all promotions, ordered by highest
        /// discount, into lstMelhores in place of what it held.
        /// </summary>
        private static  void CarregarMelhoresGeral(string Excessoes)
        {
            // The cache is emptied before the query runs. If the query throws, the cache holds
            // only the rows read up to that point.
            lstMelhores.Clear();
            Commando.Parameters.Clear();
            // Parameters are cleared first, so only the exclusion parameters are bound when
            // ExecuteQuery runs.
            string ListaExcessoes = ParametrosExcessoes(Excessoes);
            DatR = ExecuteQuery("SELECT CodProd_Prod, DescProd_Prod, Preco_Prod, COALESCE(Desconto, 0), Estoque_prod, CodBarra_Prod, Un_Prod, QtEmb_Prod, Repasse_Prod, NomeLab_prod, COALESCE(CodProduto, 0), CodPromocao FROM Prom_Produto INNER JOIN Produtos ON Prom_Produto.CodProduto = Produtos.CodProd_Prod WHERE CodProduto not in(" + ListaExcessoes + ") and Estoque_prod > 0 Order by Desconto desc, DescProd_Prod LIMIT 50");
            ProdPedido Prod = new ProdPedido();
            try
            {
                while (DatR.Read())
                {
                    Prod = new ProdPedido();
                    Prod.Codigo = DatR.GetString(0);
                    Prod.Descricao = DatR.GetString(1);
                    Prod.Un = DatR.GetString(9);
                    Prod.Ean = Convert.ToUInt64(DatR.GetValue(5));
                    Prod.Valor = Convert.ToDouble(DatR.GetValue(2));
                    Prod.Estoque = Convert.ToInt32(DatR.GetValue(4));
                    Prod.Desconto = Convert.ToDouble(DatR.GetValue(3));
                    Prod.Repasse = Convert.ToDouble("0" + DatR.GetValue(8));
                    Prod.PVenda2 = Prod.Valor - Prod.Valor * (Prod.Desconto / 100);
                    Prod.PMaximo3 = Convert.ToDouble("0" + DatR.GetValue(7));
                    Prod.InPromocao = (Convert.ToInt32("0" + DatR.GetValue(10)) != 0);
                    Prod.Quantidade = 0;
                    Prod.Promocao = Convert.ToString(DatR.GetValue(11));
                    lstMelhores.Add(Prod);
                }
            }
            finally
            {
                DatR.Close();
            }
            Geral.UpdateAll<ProdPedido>(lstMelhores, i => i.Estoque > 10, b => b.Imagem = Properties.Resources.Est1);
            Geral.UpdateAll<ProdPedido>(lstMelhores, i => i.Estoque > 0 && !(i.Estoque > 10), b => b.Imagem = Properties.Resources.Est3);
            Geral.UpdateAll<ProdPedido>(lstMelhores, i => i.Estoque <= 0, b => b.Imagem = Properties.Resources.Est2);
            
        }

        /// <summary>
        /// Returns up to ten top-discount promotional products in stock, leaving out the given
        /// codes. "%" serves all promotions from the shared cache, and any other code queries that
        /// promotion directly.
        /// </summary>
        public static List<ProdPedido> BuscarMelhorProdutosProm(string CodPromocao, string Excessoes)
        {
            List<ProdPedido> lst= new List<ProdPedido>();
            ProdPedido Prod;
            string Consulta = "";
            if (CodPromocao == "%")
            {
                // The cache is reloaded only when it holds 10 or fewer entries. With 11 entries it
                // is reused as is, and with 10 it is reloaded from the database.
                if (!(lstMelhores.Count > 10))
                {
                    CarregarMelhoresGeral(Excessoes);
                }
                // Codes excluded in this call are also removed from the cache, so they stay out of
                // later calls until the next reload.
                lstMelhores.RemoveAll(i=>i.Codigo.IN((Excessoes ?? "").Split(',')));
                // Returns the first ten, or all that remain when there are ten or fewer.
                if (lstMelhores.Count > 0)
                {
                    for (int i = 0; i < Math.Min(10, lstMelhores.Count); i++)
                    {
                        
                        lst.Add(lstMelhores[i]);
                    }
                }
                return lst;
            }
            else
            {
                // The promotion code is bound before the exclusion parameters. For "P1" with
                // "5,7", the query gets @CodPromocao, @Excessao0 and @Excessao1, and the text "not
                // in(@Excessao0,@Excessao1)".
                Commando.Parameters.Clear();
                Commando.Parameters.AddWithValue("@CodPromocao", CodPromocao ?? "");
                // This branch neither reads nor changes the lstMelhores cache, and LIMIT 10 caps
                // the result in SQL.
                string ListaExcessoes = ParametrosExcessoes(Excessoes);
                Consulta = " SELECT CodProd_Prod, DescProd_Prod, Preco_Prod, COALESCE(Desconto,0),Estoque_prod,CodBarra_Prod,Un_Prod,QtEmb_Prod,Repasse_Prod,NomeLab_prod,COALESCE(CodProduto, 0),CodPromocao FROM Prom_Produto INNER JOIN Produtos ON Prom_Produto.CodProduto = Produtos.CodProd_Prod WHERE  CodPromocao = @CodPromocao and   CodProduto not in(" + ListaExcessoes + ") and Estoque_prod > 0 Order by Desconto desc,DescProd_Prod LIMIT 10 ";
                DatR = ExecuteQuery(Consulta );
                Prod = new ProdPedido();
                try
                {
                    while (DatR.Read())
                    {
                        Prod = new ProdPedido();
                        Prod.Codigo = DatR.GetString(0);
                        Prod.Descricao = DatR.GetString(1);
                        Prod.Un = DatR.GetString(9);
                        Prod.Ean = Convert.ToUInt64(DatR.GetValue(5));
                        Prod.Valor = Convert.ToDouble(DatR.GetValue(2));
                        Prod.Estoque = Convert.ToInt32(DatR.GetValue(4));
                        Prod.Desconto = Convert.ToDouble(DatR.GetValue(3));
                        Prod.Repasse = Convert.ToDouble("0" + DatR.GetValue(8));
                        Prod.PVenda2 = Prod.Valor - Prod.Valor * (Prod.Desconto / 100);
                        Prod.PMaximo3 = Convert.ToDouble("0" + DatR.GetValue(7));
                        Prod.InPromocao = (Convert.ToInt32("0" + DatR.GetValue(10)) != 0);
                        Prod.Quantidade = 0;
                        Prod.Promocao = Convert.ToString(DatR.GetValue(11));
                        lst.Add(Prod); 
                    }
                }
                finally
                {
                    DatR.Close();
                }
                Geral.UpdateAll<ProdPedido>(lst, i => i.Estoque > 10, b => b.Imagem = Properties.Resources.Est1);
                Geral.UpdateAll<ProdPedido>(lst, i => i.Estoque > 0 && !(i.Estoque > 10), b => b.Imagem = Properties.Resources.Est3);
                Geral.UpdateAll<ProdPedido>(lst, i => i.Estoque <= 0, b => b.Imagem = Properties.Resources.Est2);
                return lst;
            }
        }
 

        /// <summary>
        /// Returns one more than the highest order number stored. For example, a highest Numero of
        /// 41 gives 42. The number is not reserved; it is only used once GravarPedido inserts a row
        /// with it.
        /// </summary>
        public static int GetProxPedido()
        {
            try
            {
                Commando.CommandText = "SELECT COALESCE(MAX(Numero),0) FROM Pedidos ";
                DatR = Commando.ExecuteReader();
                if (DatR.HasRows)
                {
                    DatR.Read();
                    // An aggregate query always returns one row, and COALESCE turns the MAX of an
                    // empty table into 0, so an empty Pedidos table gives 1 through this line.
                    return Convert.ToInt32(DatR.GetValue(0))+1;
                }
                else return 1;
            }
            finally
            {
                DatR.Close();
            }
        }

       
        /// <summary>
        /// Rewrites a decimal number as text with a point as the decimal mark and no group
        /// separators. The last comma and the last point decide which mark is the decimal.
        /// </summary>
        public static string LimpaPrecoSql(string Preco)
        {
            bool V = false;
            bool P = false;
            int PAV = 0;
            int PAP = 0;

            try
            {
                // Records whether a comma and a point occur, and the index of the last one of
                // each.
                for (int i = 0; i < Preco.Length; i++)
                {
                    if (Preco.Substring(i, 1) == ",")
                    {
                        V = true;
                        PAV = i;
                    }

                    if (Preco.Substring(i, 1) == ".")
                    {
                        P = true;
                        PAP = i;
                    }

                }

                // With both marks present, whichever comes last is the decimal. "1.234,56" has the
                // comma last, so points are removed and the comma becomes a point, giving
                // "1234.56". "1,234.56" has the point last, so commas are removed, giving
                // "1234.56".
                if (V == true & P == true)
                {
                    if (PAV > PAP)
                    {
                        Preco = Preco.Replace(".", "");
                        Preco = Preco.Replace(",", ".");
                    }
                    else
                    {
                        Preco = Preco.Replace(",", "");
                    }
                }
                else
                    if (V == true && P == false)
                    {
                        // A lone comma is taken as the decimal mark, so "12,5" becomes "12.5".
                        // Text with only points, or with neither mark, is returned unchanged.
                        Preco = Preco.Replace(Convert.ToChar(","), Convert.ToChar("."));
                    }

                return  Preco;

            }

            catch (Exception)
            {
            }
            // Only a null argument reaches this line, since Preco.Length throws and the catch
            // swallows it, so null is returned.
            return Preco;
        }

        /// <summary>
        /// Convert.ToString uses the current culture, so in a comma-decimal culture 12.5 becomes
        /// "12,5", which the string overload then turns into "12.5".
        /// </summary>
        public static string LimpaPrecoSql(double Preco)
        {
            return LimpaPrecoSql(Convert.ToString(Preco));
        }


        /// <summary>
        /// Inserts the order header and then one row per item, all under Ped.Numero. The statements
        /// run one at a time, so a failure part-way leaves the header and the earlier items stored.
        /// </summary>
        public static void GravarPedido(Pedido Ped)
        {
            Commando.Parameters.Clear();
            Commando.Parameters.AddWithValue("@TipoFatura", Ped.TipoFaturamento ?? "");
            Commando.Parameters.AddWithValue("@TipoPagamento", Ped.TipoPagamento ?? "");
            // The creation time is stored as "dd/MM/yyyy HH:mm:ss" text, and both status columns
            // start at 0. ToString("F") gives two decimals without group separators. For example,
            // 1234.5 becomes "1234,50" under a comma culture, and LimpaPrecoSql turns it into
            // "1234.50".
            Commando.CommandText = "INSERT INTO PEDIDOS (Numero,DataCriacao,StatusPedido,StatusRetorno,TipoFatura,TipoPagamento,Prazo,Valor,CodCliente,TipoPreco)  VALUES(" + Ped.Numero + ",'" + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + "',0,0,@TipoFatura,@TipoPagamento," + Ped.Prazo + ",'" + LimpaPrecoSql(Ped.ValorTotal.ToString("F"))  + "'," + Ped.CodCliente+",'"+Ped.TipoPreco+"')";
            Commando.ExecuteNonQuery();
            for (int i = 0; i < Ped.Itens.Length; i++)
            {
                // Each item binds the same parameter names, so the previous item's values must be
                // cleared before adding new ones.
                Commando.Parameters.Clear();
                Commando.Parameters.AddWithValue("@CodProduto", Ped.Itens[i].CodProdCliente ?? "");
                Commando.Parameters.AddWithValue("@Motivo", Ped.Itens[i].Motivo ?? "");
                Commando.Parameters.AddWithValue("@Promocao", Ped.Itens[i].Promocao ?? "");
                // QuantFatura starts at 0, and GravarRetorno later sets it from each item's
                // QuantAtendida.
                Commando.CommandText = "INSERT INTO PEDIDO_Itens (NumPedido,CodProduto,Quantidade,QuantFatura,Desconto,Motivo,Ean,Promocao)  VALUES(" + Ped.Numero + ",@CodProduto," + Ped.Itens[i].Quantidade + ",0," + LimpaPrecoSql(Ped.Itens[i].Desconto) + ",@Motivo,'"+Ped.Itens[i].Ean+"',@Promocao)";
                Commando.ExecuteNonQuery();
            }
            
        }

        /// <summary>
        /// Saves a setting as an upsert. It checks whether the key exists, then updates or inserts
        /// with the two parameters already bound.
        /// </summary>
        public static void GravaConfig(string Chave,string Valor)
        {
            try
            {
                Commando.Parameters.Clear();
                Commando.Parameters.AddWithValue("@Chave", Chave ?? "");
                Commando.Parameters.AddWithValue("@Valor", Valor ?? "");
                Commando.CommandText = "SELECT * FROM ConfigGeral where Chave =@Chave";
                DatR = Commando.ExecuteReader();
                // The reader is closed in both branches before ExecuteNonQuery, because the same
                // command runs the second statement.
                if (DatR.HasRows)
                {
                    DatR.Close();
                    Commando.CommandText = "UPDATE ConfigGeral set Valor=@Valor WHERE Chave=@Chave";
                    Commando.ExecuteNonQuery();
                }
                else
                {
                    DatR.Close();
                    Commando.CommandText = "INSERT INTO ConfigGeral(Chave,Valor) VALUES(@Chave,@Valor)";
                    Commando.ExecuteNonQuery();
                }
            }
            catch(Exception ex)
            {
                // Only an error whose message mentions "Command Text" rebuilds the shared command.
                // The error still reaches the caller: the setting was not saved.
                if(ex.Message.Contains("Command Text"))
                {
                    Commando = new SQLiteCommand();
                    Commando.Connection = cnn;
                }
                throw;
            }
        }

        /// <summary>
        /// Returns the stored value for the key, or an empty string when the key is absent. The
        /// caller cannot tell a missing key from a value stored as empty.
        /// </summary>
        public static string BuscaConfig(string Chave)
        {
            try
            {
                Commando.Parameters.Clear();
                Commando.Parameters.AddWithValue("@Chave", Chave ?? "");
                Commando.CommandText = "SELECT Valor FROM ConfigGeral where Chave =@Chave";
                DatR = Commando.ExecuteReader();
                if (DatR.HasRows)
                {
                    DatR.Read();
                    return Convert.ToString(DatR.GetValue(0));
                }
                else return "";
            }
            finally
            {
                DatR.Close();
            }
        }

        public static string ExecuteScalar(string sql)
        {
            try
            {
                Commando.CommandText = sql;
                // Returns the first column of the first row as text. A null or DBNull result gives
                // an empty string, and so does any exception. Parameters left on the shared
                // command stay bound.
                return Convert.ToString( Commando.ExecuteScalar());
            }
            catch (Exception)
            {
                return "";
            }
            finally
            {
                DatR.Close();
            }
        }

        /// <summary>
        /// Writes the delivered quantity and the reason for each item of the order, matched by
        /// order number and product code. An item with no matching row changes nothing.
        /// </summary>
        public static void GravarRetorno(Pedido Ped)
        { 
            for (int i = 0; i < Ped.Itens.Length; i++)
            {
                Commando.Parameters.Clear();
                Commando.Parameters.AddWithValue("@Motivo", Ped.Itens[i].Motivo ?? "");
                Commando.Parameters.AddWithValue("@CodProduto", Ped.Itens[i].CodProdCliente ?? "");
                Commando.CommandText = "UPDATE PEDIDO_Itens SET QuantFatura =" + Ped.Itens[i].QuantAtendida+",Motivo =@Motivo WHERE NumPedido=" + Ped.Numero + " AND CodProduto=@CodProduto";
                Commando.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Replaces an order by deleting its header and items and then inserting it again with the
        /// same number. The creation time is reset to now and both statuses are reset to 0.
        /// </summary>
        public static void AlterarPedido(Pedido Ped)
        {
            Commando.CommandText = "DELETE  FROM PEDIDOS WHERE Numero =" + Ped.Numero;
            Commando.ExecuteNonQuery();
            Commando.CommandText = "DELETE  FROM PEDIDO_Itens WHERE NumPedido =" + Ped.Numero;
            Commando.ExecuteNonQuery();
            GravarPedido(Ped);
        }

        /// <summary>
        /// Deletes the header and then the items of the order. Neither statement binds parameters;
        /// both use the number as literal text.
        /// </summary>
        public static void RemoverPedido(Pedido Ped)
        {
            Commando.CommandText = "DELETE  FROM PEDIDOS WHERE Numero =" + Ped.Numero;
            Commando.ExecuteNonQuery();
            Commando.CommandText = "DELETE  FROM PEDIDO_Itens WHERE NumPedido =" + Ped.Numero;
            Commando.ExecuteNonQuery();
        }

        /// <summary>
        /// Stores the status as quoted text of the integer, for example '2'.
        /// </summary>
        public static void AlterarStatusRetorno(int NumPedido, int StatusRet)
        {
            Commando.CommandText = "UPDATE PEDIDOS SET StatusRetorno ='" + StatusRet + "' WHERE Numero =" + NumPedido;
            Commando.ExecuteNonQuery();  
        }

        public static void AlterarStatusPedido(int NumPedido, int StatusRet)
        {
            // Runs through ExecuteNoQuery, so after this call the shared command is a new one with
            // no parameters.
            ExecuteNoQuery("UPDATE PEDIDOS SET StatusPedido ='" + StatusRet + "' WHERE Numero =" + NumPedido);
        }

        /// <summary>
        /// Loads all orders with their items from a join that yields one row per item. The inner
        /// join to Pedido_Itens leaves out orders that have no items.
        /// </summary>
        public static List<Pedido> BuscarPedidos()
        {
            try
            {
                List<Pedido> Peds = new List<Pedido>();
                 DateTime DG;
                List<Produto> ProdP = new List<Produto>();
                Pedido P = new Pedido();
                Produto Pd = new Produto();
                // Reason codes '06' and '07' are turned into text, and other reasons pass through
                // as stored. The columns cp, Nu and nom are constant empty strings. The LEFT JOIN
                // to Produtos fills the description when the product code exists.
                Commando.CommandText = "SELECT Numero,dataCriacao,StatusPedido, StatusRetorno,TipoFatura,TipoPagamento,Prazo,Valor,codProduto,Quantidade,QuantFatura,Desconto,CodCliente" +
                    ",CASE Motivo WHEN '06' THEN 'ETOQUE DISPONIVEL MENOR QUE PEDIDO' WHEN '07' THEN 'FALTA' ELSE Motivo END as Motivo" +
                    ",'' as cp,'' as Nu,Ean,'' as nom,DescProd_Prod,TipoPreco,Promocao FROM Pedidos INNER JOIN Pedido_Itens ON  Pedido_Itens.NumPedido = Pedidos.Numero "+
                    " LEFT JOIN Produtos ON Produtos.CodProd_Prod = Pedido_Itens.CodProduto ";
                DatR = Commando.ExecuteReader();
                while (DatR.Read())
                {
                    Pd = new Produto();
                    // Items are grouped by watching Numero change between consecutive rows. When
                    // it changes, the collected items go to the previous order, that order joins
                    // the list, and a new Pedido starts. For example, rows (1,A), (1,B), (2,C)
                    // give order 1 with A and B, then order 2 with C after the loop.
                    if (P.Numero != Convert.ToInt32(DatR.GetValue(0)))
                    {
                        // The positive-number test keeps the starting Pedido, which has no number
                        // read yet, out of the list.
                        if (P.Numero > 0)
                        {
                            if (ProdP.Count > 0)
                            {
                                P.Itens = ProdP.ToArray();
                                Peds.Add(P);
                                ProdP = new List<Produto>();
                            }
                        }
                        P = new Pedido();
                        P.Numero = Convert.ToInt32(DatR.GetValue(0));
                        // The creation text written by GravarPedido is parsed with
                        // Convert.ToDateTime under the current culture, then split into date and
                        // time strings.
                        DG = Convert.ToDateTime(DatR.GetString(1));
                        P.DataGerPedido = DG.ToString("dd/MM/yyyy");
                        P.HoraGerPedido = DG.ToString("HH:mm:ss");
                        P.StatusPed = Convert.ToInt32(DatR.GetValue(2));
                        P.StatusRet = Convert.ToInt32(DatR.GetValue(3));
                        P.TipoFaturamento = Convert.ToString(DatR.GetValue(4));
                        P.TipoPagamento = Convert.ToString(DatR.GetValue(5));
                        P.Prazo = Convert.ToInt32(DatR.GetValue(6));
                        P.ValorTotal = Convert.ToDouble(DatR.GetValue(7));
                        P.CodCliente = Convert.ToInt32(DatR.GetValue(12));
                        // Columns 14, 15 and 17 are constant empty strings, so CodProjeto and
                        // NomeArq are empty and NumeroPedido becomes 0 through the "0" prefix.
                        P.CodProjeto = Convert.ToString(DatR.GetValue(14));
                        P.NumeroPedido = Convert.ToUInt64("0" + DatR.GetValue(15));
                        P.NomeArq = Convert.ToString(DatR.GetValue(17));
                        P.TipoPreco = Convert.ToByte("0"+DatR.GetValue(19));
                    }
                    Pd.CodProdCliente = Convert.ToString(DatR.GetValue(8));
                    Pd.Quantidade = Convert.ToInt32(DatR.GetValue(9));
                    Pd.QuantAtendida = Convert.ToInt32(DatR.GetValue(10));
                    Pd.Desconto = Convert.ToDouble(DatR.GetValue(11));
                    Pd.Motivo = Convert.ToString(DatR.GetValue(13));
                    Pd.Ean = Convert.ToUInt64("0" + DatR.GetValue(16));
                    Pd.Descricao = Convert.ToString(DatR.GetValue(18));
                    Pd.Promocao = Convert.ToString(DatR.GetValue(20));
                    ProdP.Add(Pd);
                }
                // The last order is added here, because no later row triggers its switch inside
                // the loop.
                if (ProdP.Count > 0)
                {
                    P.Itens = ProdP.ToArray();
                    Peds.Add(P);
                    ProdP = new List<Produto>();
                }
                    return Peds;
            }
            finally
            {
                DatR.Close();
            }
        }

        /// <summary>
        /// Loads one order by number, building items the same way as BuscarPedidos. The filter
        /// means the number changes only on the first row.
        /// </summary>
        public static Pedido BuscarPedido(int Numero)
        {
            try
            {
                DateTime DG;
                List<Produto> ProdP = new List<Produto>();
                Pedido P = new Pedido();
                Produto Pd = new Produto();
                Commando.CommandText = "SELECT Numero,dataCriacao,StatusPedido," +
                    "StatusRetorno,TipoFatura,TipoPagamento,Prazo,Valor,codProduto,Quantidade,QuantFatura," +
                    "Desconto,CodCliente" +
                    ",CASE Motivo WHEN '06' THEN 'ETOQUE DISPONIVEL MENOR QUE PEDIDO' WHEN '07' THEN 'FALTA' ELSE Motivo " +
                    "END as Motivo,'' as cp,'' as Nu,Ean,'' as nom,DescProd_Prod,TipoPreco,Promocao FROM Pedidos INNER JOIN Pedido_Itens"+
                    " ON  Pedido_Itens.NumPedido = Pedidos.Numero LEFT JOIN Produtos ON Produtos.CodProd_Prod = Pedido_Itens.CodProduto"+
                    " where Pedidos.Numero = "+Numero;
                DatR = Commando.ExecuteReader();
                while (DatR.Read())
                {
                    Pd = new Produto();
                    if (P.Numero != Convert.ToInt32(DatR.GetValue(0)))
                    {
                        if (P.Numero > 0)
                        {
                            if (ProdP.Count > 0)
                            {
                                P.Itens = ProdP.ToArray();
                                ProdP = new List<Produto>();
                            }
                        }
                        P = new Pedido();
                        P.Numero = Convert.ToInt32(DatR.GetValue(0));
                        DG = Convert.ToDateTime(DatR.GetString(1));
                        P.DataGerPedido = DG.ToString("dd/MM/yyyy");
                        P.HoraGerPedido = DG.ToString("HH:mm:ss");
                        P.StatusPed = Convert.ToInt32(DatR.GetValue(2));
                        P.StatusRet = Convert.ToInt32(DatR.GetValue(3));
                        P.TipoFaturamento = Convert.ToString(DatR.GetValue(4));
                        P.TipoPagamento = Convert.ToString(DatR.GetValue(5));
                        P.Prazo = Convert.ToInt32(DatR.GetValue(6));
                        P.ValorTotal = Convert.ToDouble(DatR.GetValue(7));
                        P.CodCliente = Convert.ToInt32(DatR.GetValue(12));
                        P.CodProjeto = Convert.ToString(DatR.GetValue(14));
                        P.NumeroPedido = Convert.ToUInt64("0" + DatR.GetValue(15));
                        P.NomeArq = Convert.ToString(DatR.GetValue(17));
                        P.TipoPreco = Convert.ToByte("0" + DatR.GetValue(19));
                    }
                    Pd.CodProdCliente = Convert.ToString(DatR.GetValue(8));
                    Pd.Quantidade = Convert.ToInt32(DatR.GetValue(9));
                    Pd.QuantAtendida = Convert.ToInt32(DatR.GetValue(10));
                    Pd.Desconto = Convert.ToDouble(DatR.GetValue(11));
                    Pd.Motivo = Convert.ToString(DatR.GetValue(13));
                    Pd.Ean = Convert.ToUInt64("0" + DatR.GetValue(16));
                    Pd.Descricao = Convert.ToString(DatR.GetValue(18));
                    Pd.Promocao = Convert.ToString(DatR.GetValue(20));
                    ProdP.Add(Pd);
                }
                // With no rows, the Pedido created at the start is returned, with no number or
                // items set from the database.
                if (ProdP.Count > 0)
                {
                    P.Itens = ProdP.ToArray();
                    ProdP = new List<Produto>();
                }
                    return P;
            }
            finally
            {
                DatR.Close();
            }
        }

        /// <summary>
        /// Lists every promotion that contains the product, with its dates, term and minimum value.
        /// Errors reach the caller after the reader is closed.
        /// </summary>
        public static List<ProdPromocao> BuscarPromocao(int CodProduto)
        {
            List<ProdPromocao> lstPromocao = new List<ProdPromocao>();
            
            // The product code is compared as quoted text built from the integer, for example
            // '125'.
            DatR = ExecuteQuery("SELECT CodPromocao,CodProduto,Desconto,DataIni,DataFim,Prazo,ValMinimo FROM Prom_Produto INNER JOIN Promocao on Prom_Produto.CodPromocao = Promocao.Codigo WHERE Prom_Produto.CodProduto='"+CodProduto+"'");
            ProdPromocao Promocao = new ProdPromocao();
            try
            {
                while (DatR.Read())
                {
                
                    Promocao = new ProdPromocao();
                    Promocao.CodPromocao = DatR.GetString(0);
                    Promocao.CodProduto = Convert.ToInt32(DatR.GetValue(1));
                    Promocao.Desconto = Convert.ToDouble(DatR.GetValue(2));
                    // The start and end dates are stored as text and parsed under the current
                    // culture. A value that does not parse throws.
                    Promocao.DataIni = Convert.ToDateTime(DatR.GetString(3));
                    Promocao.DataFim = Convert.ToDateTime(DatR.GetString(4));
                    Promocao.Prazo = Convert.ToInt32(DatR.GetValue(5));
                    Promocao.Minimo = Convert.ToDouble(DatR.GetValue(6));
                    lstPromocao.Add(Promocao);
                }
            }
            finally
            {
                DatR.Close();
            }
            return lstPromocao;
        }
        /// <summary>
        /// Lists every promotion ordered by code, without product data.
        /// </summary>
        public static List<ProdPromocao> BuscarPromocoes()
        {
            List<ProdPromocao> lstPromocao = new List<ProdPromocao>();

            // Columns 1 and 2 are constant zeros and are not read, so CodProduto and Desconto keep
            // their default values.
            DatR = ExecuteQuery("SELECT Codigo,0,0,DataIni,DataFim,Prazo,ValMinimo FROM  Promocao order by codigo");
            ProdPromocao Promocao = new ProdPromocao();
            try
            {
                while (DatR.Read())
                {

                    Promocao = new ProdPromocao();
                    Promocao.CodPromocao = DatR.GetString(0);
                    Promocao.DataIni = Convert.ToDateTime(DatR.GetString(3));
                    Promocao.DataFim = Convert.ToDateTime(DatR.GetString(4));
                    Promocao.Prazo = Convert.ToInt32(DatR.GetValue(5));
                    Promocao.Minimo = Convert.ToDouble(DatR.GetValue(6));
                    lstPromocao.Add(Promocao);
                }
            }
            finally
            {
                DatR.Close();
            }
            return lstPromocao;
        }
    }
}
