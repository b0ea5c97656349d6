// Substituto dos serviços web do distribuidor, PeDados2 e Atualizacao, para rodar o PedEletronico
// nesta máquina: um HttpListener em 127.0.0.1 que responde às chamadas SOAP 1.1 dos proxies do
// programa, com o catálogo de Catalogo.xml e as versões publicadas em Atualizacoes/<sistema>/.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Distribuidor
{
    public class Servidor
    {
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace Tempuri = "http://tempuri.org/";

        private readonly HttpListener Ouvinte = new HttpListener();
        private readonly DataSet Catalogo = new DataSet();
        private readonly string PastaAtualizacoes;
        // Pedidos recebidos: "cliente/numero" -> (produto, quantidade pedida, quantidade atendida).
        private readonly Dictionary<string, List<object[]>> Pedidos = new Dictionary<string, List<object[]>>();

        public Servidor(string ArquivoCatalogo, string PastaAtualizacoes)
        {
            Catalogo.ReadXml(ArquivoCatalogo, XmlReadMode.ReadSchema);
            this.PastaAtualizacoes = PastaAtualizacoes;
        }

        /// <summary>
        /// Escuta no endereço (esquema, máquina e porta) de cada url.
        /// </summary>
        public void Iniciar(IEnumerable<string> Urls)
        {
            foreach (string Prefixo in Urls.Select(u => new Uri(u).GetLeftPart(UriPartial.Authority) + "/").Distinct())
                Ouvinte.Prefixes.Add(Prefixo);
            Ouvinte.Start();
            new Thread(Atender) { IsBackground = true }.Start();
        }

        public void Parar()
        {
            Ouvinte.Close();
        }

        private void Atender()
        {
            while (Ouvinte.IsListening)
            {
                HttpListenerContext Contexto;
                try { Contexto = Ouvinte.GetContext(); }
                catch (Exception) { return; }
                try
                {
                    XElement Chamada = XDocument.Load(Contexto.Request.InputStream).Root.Element(Soap + "Body").Elements().First();
                    byte[] Resposta = Responder(Chamada);
                    Contexto.Response.ContentType = "text/xml; charset=utf-8";
                    Contexto.Response.OutputStream.Write(Resposta, 0, Resposta.Length);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                    Contexto.Response.StatusCode = 500;
                }
                Contexto.Response.Close();
            }
        }

        private byte[] Responder(XElement Chamada)
        {
            string Metodo = Chamada.Name.LocalName;
            Func<string, string> Valor = nome => (string)Chamada.Element(Tempuri + nome);
            object Resultado;
            int? Versao = null;
            switch (Metodo)
            {
                case "BuscarDadosGeral":
                    Resultado = DadosDosClientes(Chamada.Element(Tempuri + "cnpjs").Elements().Select(e => (long)e).ToList());
                    break;
                case "EnviarPedido":
                    Resultado = ReceberPedido(Chamada.Element(Tempuri + "ped"));
                    break;
                case "GetStatusRetorno":
                    Resultado = Pedidos.ContainsKey(Valor("codCliente") + "/" + Valor("numero")) ? 1 : 0;
                    break;
                case "BuscaRetorno":
                    Resultado = Retorno(Valor("codCliente") + "/" + Valor("numero"));
                    break;
                case "VerificarAtualizacao":
                    Resultado = Versoes(Valor("sistema")).Keys.Any(v => v > int.Parse(Valor("versao")));
                    break;
                case "BaixarAtualizacao":
                    Dictionary<int, string> Publicadas = Versoes(Valor("sistema"));
                    Versao = Publicadas.Keys.DefaultIfEmpty(0).Max();
                    Resultado = Publicadas.Count == 0 ? "" : Convert.ToBase64String(File.ReadAllBytes(Publicadas[Versao.Value]));
                    break;
                default:
                    throw new NotSupportedException(Metodo);
            }

            MemoryStream Saida = new MemoryStream();
            using (XmlWriter W = XmlWriter.Create(Saida, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
            {
                W.WriteStartElement("soap", "Envelope", Soap.NamespaceName);
                W.WriteStartElement("Body", Soap.NamespaceName);
                W.WriteStartElement(Metodo + "Response", Tempuri.NamespaceName);
                W.WriteStartElement(Metodo + "Result", Tempuri.NamespaceName);
                if (Resultado is IXmlSerializable)
                    ((IXmlSerializable)Resultado).WriteXml(W);
                else
                    W.WriteString(Resultado is bool ? XmlConvert.ToString((bool)Resultado) : Resultado.ToString());
                W.WriteEndElement();
                if (Versao.HasValue)
                    W.WriteElementString("versao", Tempuri.NamespaceName, Versao.ToString());
                W.WriteEndDocument();
            }
            return Saida.ToArray();
        }

        /// <summary>
        /// O catálogo inteiro, com CADCLI, CADCONDCLI e CADRESTRI só dos clientes desses CNPJs.
        /// </summary>
        private DataSet DadosDosClientes(List<long> Cnpjs)
        {
            DataSet Dados = Catalogo.Copy();
            DataTable Clientes = Dados.Tables["CADCLI"];
            foreach (DataRow Cli in Clientes.Select())
                if (!Cnpjs.Contains(long.Parse(new string(Convert.ToString(Cli[3]).Where(char.IsDigit).ToArray()))))
                    Cli.Delete();
            List<int> Codigos = Clientes.Select().Select(c => (int)c[0]).ToList();
            foreach (string Tabela in new[] { "CADCONDCLI", "CADRESTRI" })
                foreach (DataRow Linha in Dados.Tables[Tabela].Select())
                    if (!Codigos.Contains((int)Linha[0]))
                        Linha.Delete();
            Dados.AcceptChanges();
            return Dados;
        }

        /// <summary>
        /// 9 para cliente desconhecido, 12 para pedido já enviado; senão atende cada item com o
        /// que houver em estoque, baixa o estoque e responde 10.
        /// </summary>
        private int ReceberPedido(XElement Ped)
        {
            string Cliente = (string)Ped.Element(Tempuri + "CodCliente");
            if (!Catalogo.Tables["CADCLI"].Select().Any(c => c[0].ToString() == Cliente))
                return 9;
            string Chave = Cliente + "/" + (string)Ped.Element(Tempuri + "Numero");
            if (Pedidos.ContainsKey(Chave))
                return 12;
            List<object[]> Itens = new List<object[]>();
            foreach (XElement Item in Ped.Descendants(Tempuri + "Produto"))
            {
                string Codigo = (string)Item.Element(Tempuri + "CodProdCliente");
                int Pedida = (int)Item.Element(Tempuri + "Quantidade");
                DataRow Prod = Catalogo.Tables["CADPRO"].Select().FirstOrDefault(p => p[0].ToString() == Codigo);
                int Atendida = Prod == null ? 0 : Math.Min(Pedida, (int)Prod[5]);
                if (Prod != null)
                    Prod[5] = (int)Prod[5] - Atendida;
                Itens.Add(new object[] { Codigo, Pedida, Atendida });
            }
            Pedidos[Chave] = Itens;
            return 10;
        }

        /// <summary>
        /// Uma linha por item: 0 número, 1 item, 2 quantidade atendida, 3 quantidade pedida, 4 produto.
        /// </summary>
        private DataTable Retorno(string Chave)
        {
            DataTable Tabela = new DataTable("RETORNO");
            Tabela.Columns.Add("Numero", typeof(int));
            Tabela.Columns.Add("Item", typeof(int));
            Tabela.Columns.Add("QtdAtendida", typeof(int));
            Tabela.Columns.Add("QtdPedida", typeof(int));
            Tabela.Columns.Add("CodProduto", typeof(string));
            List<object[]> Itens;
            if (Pedidos.TryGetValue(Chave, out Itens))
                for (int i = 0; i < Itens.Count; i++)
                    Tabela.Rows.Add(int.Parse(Chave.Split('/')[1]), i + 1, Itens[i][2], Itens[i][1], Itens[i][0]);
            return Tabela;
        }

        /// <summary>
        /// As versões publicadas para o sistema: cada arquivo da sua pasta pelo número do seu nome.
        /// </summary>
        private Dictionary<int, string> Versoes(string Sistema)
        {
            string Pasta = Path.Combine(PastaAtualizacoes, Sistema);
            Dictionary<int, string> Arquivos = new Dictionary<int, string>();
            int Numero;
            foreach (string Arquivo in Directory.Exists(Pasta) ? Directory.GetFiles(Pasta) : new string[0])
                if (int.TryParse(Path.GetFileNameWithoutExtension(Arquivo), out Numero))
                    Arquivos[Numero] = Arquivo;
            return Arquivos;
        }

        /// <summary>
        /// Distribuidor.exe config-do-programa [pasta-dos-dados]: escuta nos endereços (as urls) do
        /// appSettings do programa até ser encerrado.
        /// </summary>
        static void Main(string[] args)
        {
            string Pasta = args.Length > 1 ? args[1] : AppDomain.CurrentDomain.BaseDirectory;
            Servidor S = new Servidor(Path.Combine(Pasta, "Catalogo.xml"), Path.Combine(Pasta, "Atualizacoes"));
            S.Iniciar(XDocument.Load(args[0]).Descendants("appSettings").Elements("add").Select(a => (string)a.Attribute("value")).Where(v => Uri.IsWellFormedUriString(v, UriKind.Absolute)));
            Console.WriteLine("Distribuidor escutando.");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
