/*
 * Tests the order cycle for client 1 against the catalog Cadastros imports in the constructor. The
 * cycle covers product listing, saving, editing and removing orders, sending through Faturamento,
 * reading the distributor's return, and listing orders with their items. The constructor rebuilds
 * the database, upgrades it, registers the CNPJ and imports, so every test sees the same 14
 * products. Novo, Gravado and Itens build, save and flatten orders for the assertions.
 */
using System.Collections.Generic;
using System.Linq;
using PedEletronico.Properties;
using PedEletronico.TordeRa;
using Xunit;

namespace PedEletronico.Tests
{
    /// <summary>
    /// Produtos, pedidos, envio, retorno e lista dos pedidos, com o catálogo trazido do distribuidor
    /// para o CNPJ da FARMACIA CENTRAL (cliente 1).
    /// </summary>
    public class PedidosTests
    {
        public PedidosTests()
        {
            Banco.Novo();
            Geral.VerificaAtualizacao();
            Persistencia.GravaCNPJCliente("12345678000195");
            new ClAtualizar(Geral.DirAtu).Cadastros();
        }

        /// <summary>
        /// Builds an unsaved order with the next number from GetProxPedido. It sets a fixed total
        /// of 10.5, and every item gets discount 2.5 and motive "00".
        /// </summary>
        private static Pedido Novo(int Cliente, params (string Codigo, int Quantidade)[] Itens)
        {
            return new Pedido
            {
                Numero = Persistencia.GetProxPedido(),
                CodCliente = Cliente,
                ValorTotal = 10.5,
                Itens = Itens.Select(i => new Produto { CodProdCliente = i.Codigo, Quantidade = i.Quantidade, Desconto = 2.5, Motivo = "00" }).ToArray()
            };
        }

        /// <summary>
        /// Rereads after saving, so callers compare against what the database holds rather than the
        /// object they built.
        /// </summary>
        private static Pedido Gravado(int Cliente, params (string Codigo, int Quantidade)[] Itens)
        {
            Pedido Ped = Novo(Cliente, Itens);
            Persistencia.GravarPedido(Ped);
            return Persistencia.BuscarPedido(Ped.Numero);
        }

        /// <summary>
        /// Flattens each item to code:quantity:served:motive so a whole item list is compared in
        /// one assertion. An item not yet returned reads, for example, "1:2:0:00".
        /// </summary>
        private static string[] Itens(Pedido Ped)
        {
            return Ped.Itens.Select(i => i.CodProdCliente + ":" + i.Quantidade + ":" + i.QuantAtendida + ":" + i.Motivo).ToArray();
        }

        [Fact]
        public void Produtos_MarcaOEstoqueAcheOCodigoDeBarrasEMostraAsPromocoes()
        {
            // Fills Geral.Produtos for the client. Each entry's Imagem comes from its stock.
            Geral.AtualizarProdutos(Persistencia.BuscaClientes().Single(), 0);

            Assert.Equal(14, Geral.Produtos.Count);
            foreach (ProdPedido P in Geral.Produtos)
                Assert.Same(P.Estoque > 10 ? Resources.Est1 : P.Estoque > 0 ? Resources.Est3 : Resources.Est2, P.Imagem);
            Assert.Equal(new[] { "TODOS", "GENERICO/SIMILAR", "PERFUMARIA" }, Persistencia.BuscarRamo().Rows.Cast<System.Data.DataRow>().Select(r => (string)r[0]));
            Assert.Equal("14", Persistencia.BuscarProduto("7891234500141").Codigo);
            // An unknown barcode yields a product with a null Codigo rather than a null product.
            Assert.Null(Persistencia.BuscarProduto("123").Codigo);
            Assert.Equal(8, Persistencia.BuscarPromocao(3).Single(p => p.CodPromocao == "101").Desconto);
            // The codes are sorted numerically here, so the query's own order is not part of the
            // check.
            Assert.Equal(new[] { "1", "2", "3", "4", "5", "6" }, Persistencia.BuscarProdutosProm("101").Select(p => p.Codigo).OrderBy(int.Parse));

            // As melhores ofertas: as dez de maior desconto em estoque, sem os códigos dados; com
            // dez ou menos restando, as que restam, e a carga nova que vem depois não as repete.
            Assert.Equal(new[] { "11", "10", "9", "8", "7", "6", "5", "4", "3", "2" }, Persistencia.BuscarMelhorProdutosProm("%", "12").Select(p => p.Codigo));
            Assert.Equal(new[] { "10", "9", "8", "7", "6", "5", "4", "3", "2", "1" }, Persistencia.BuscarMelhorProdutosProm("%", "11").Select(p => p.Codigo));
            Assert.Equal(new[] { "12", "11", "9", "8", "7", "6", "5", "4", "3", "2" }, Persistencia.BuscarMelhorProdutosProm("%", "10").Select(p => p.Codigo));
        }

        [Fact]
        public void Consultas_UmaLinhaQueNaoConverteNaoTravaAsSeguintes()
        {
            // Um produto "SEM GTIN" na promoção 101, e a promoção 101 sem data de fim.
            Persistencia.ExecuteNoQuery("UPDATE Produtos SET CodBarra_Prod = '00000SEM GTIN' WHERE CodProd_Prod = '1'");
            // The empty end date is the unconvertible row.
            Persistencia.ExecuteNoQuery("UPDATE Promocao SET DataFim = '' WHERE Codigo = '101'");

            foreach (System.Action Consulta in new System.Action[] { () => Persistencia.BuscarProdutosProm("101"), () => Persistencia.BuscarMelhorProdutosProm("101", ""),
                                                                    () => Persistencia.BuscarPromocao(3), () => Persistencia.BuscarPromocoes() })
            {
                // Each query must throw FormatException. BuscaConfig then proves the shared
                // connection still answers, so the next query in the loop can run.
                Assert.Throws<System.FormatException>(Consulta);
                Assert.Equal("25", Persistencia.BuscaConfig("W_Versao"));
            }
        }

        [Fact]
        public void Pedido_GravaAlteraERemove()
        {
            Pedido Ped = Novo(1, ("1", 2), ("3", 10));
            Persistencia.GravarPedido(Ped);

            Pedido Lido = Persistencia.BuscarPedido(Ped.Numero);
            Assert.Equal(1, Lido.CodCliente);
            Assert.Equal(10.5, Lido.ValorTotal);
            Assert.Equal(new[] { "1:2:0:00", "3:10:0:00" }, Itens(Lido));
            Assert.Equal(2.5, Lido.Itens[0].Desconto);
            // Saving advances the numbering, so the next number is this one plus one.
            Assert.Equal(Ped.Numero + 1, Persistencia.GetProxPedido());

            Ped.Itens = new[] { new Produto { CodProdCliente = "5", Quantidade = 4, Motivo = "00" } };
            // AlterarPedido replaces the whole item list. Only item 5 remains afterward.
            Persistencia.AlterarPedido(Ped);
            Assert.Equal(new[] { "5:4:0:00" }, Itens(Persistencia.BuscarPedido(Ped.Numero)));
            Assert.Single(Persistencia.BuscarPedidos());

            Persistencia.RemoverPedido(Ped);
            // A removed order reads back with Numero 0, not as null.
            Assert.Equal(0, Persistencia.BuscarPedido(Ped.Numero).Numero);
        }

        [Fact]
        public void Envio_AceitoDepoisJaEnviadoEClienteZeroSemChamar()
        {
            Pedido Ped = Gravado(1, ("1", 2));

            // A return code of 10 means accepted. Its description is empty, and the send fills
            // TipoPagamento with "AV".
            int Retorno = new Faturamento().MontarPedido(ref Ped);

            Assert.Equal(10, Retorno);
            Assert.Equal("", Geral.RetornaDescErro(Retorno));
            Assert.Equal("AV", Ped.TipoPagamento);
            // Once the status is 1, sending again returns the code described as "Pedido já
            // enviado".
            Persistencia.AlterarStatusPedido(Ped.Numero, 1);
            Assert.Equal(1, Persistencia.BuscarPedido(Ped.Numero).StatusPed);
            Assert.Equal("Pedido já enviado", Geral.RetornaDescErro(new Faturamento().MontarPedido(ref Ped)));

            Pedido SemCliente = Novo(0, ("1", 1));
            Banco.Servidor.Parar();
            // With the server already stopped, client 0 still gets 9, and TipoPagamento is left
            // unset.
            Assert.Equal(9, new Faturamento().MontarPedido(ref SemCliente));
            Assert.Null(SemCliente.TipoPagamento);
        }

        [Fact]
        public void Envio_ClienteToTrocaOFaturamento11AP()
        {
            Pedido Ped = Gravado(1, ("2", 1));
            Ped.TipoFaturamento = "11";
            Ped.TipoPagamento = "AP";
            // CliTO is shared static state. Resetting it in finally keeps other tests from running
            // with the flag on.
            Geral.CliTO = true;
            try
            {
                Assert.Equal(10, new Faturamento().MontarPedido(ref Ped));
            }
            finally
            {
                Geral.CliTO = false;
            }
            // With the flag set, billing type "11" with payment "AP" is sent as "63".
            Assert.Equal("63", Ped.TipoFaturamento);
        }

        [Fact]
        public void Retorno_GravaOAtendidoEOsMotivos()
        {
            Pedido Ped = Gravado(1, ("1", 2), ("3", 10), ("14", 1));
            new Faturamento().MontarPedido(ref Ped);
            // This order is saved but never sent, so the distributor has no return for it.
            Pedido NaoEnviado = Gravado(1, ("2", 1));

            new Faturamento().BuscaRetorno(ref Ped);
            Persistencia.GravarRetorno(Ped);
            Persistencia.AlterarStatusRetorno(Ped.Numero, Ped.StatusRet);
            new Faturamento().BuscaRetorno(ref NaoEnviado);

            Pedido Lido = Persistencia.BuscarPedido(Ped.Numero);
            Assert.Equal(1, Lido.StatusRet);
            // Item 3 asked for 10 and got 8 with motive FALTA. Item 14 got 0 with the stock
            // motive. Item 1 was fully served with "00".
            Assert.Equal(new[] { "1:2:2:00", "3:10:8:FALTA", "14:1:0:ETOQUE DISPONIVEL MENOR QUE PEDIDO" }, Itens(Lido));
            // Um pedido que o distribuidor não tem fica como estava.
            Assert.Equal("-1", NaoEnviado.CodProjeto);
            Assert.Equal(new[] { "2:1:0:00" }, Itens(NaoEnviado));
        }

        [Fact]
        public void Pedidos_ListaCadaPedidoComOsSeusItens()
        {
            Gravado(1, ("1", 1), ("2", 2));
            Gravado(1, ("3", 3));

            List<Pedido> Pedidos = Persistencia.BuscarPedidos();

            // Each test starts from an empty database, so the two orders are numbered 1 and 2.
            Assert.Equal(new[] { 1, 2 }, Pedidos.Select(p => p.Numero));
            Assert.Equal(new[] { "1:1:0:00", "2:2:0:00" }, Itens(Pedidos[0]));
            Assert.Equal(new[] { "3:3:0:00" }, Itens(Pedidos[1]));
            // The item description is filled from the imported product for code 1.
            Assert.Equal("DIPIRONA 500MG 10 COMP", Pedidos[0].Itens[0].Descricao);
        }
    }
}
