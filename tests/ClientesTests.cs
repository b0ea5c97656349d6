/*
 * Tests client CNPJ registration and the Cadastros download from the distributor. Cadastros fills
 * clients, products, promotions, prices, conditions, restrictions and plans for each registered
 * CNPJ. The constructor rebuilds the database and runs the upgrade before every test, because
 * tables such as Restricoes come from the upgrade steps.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace PedEletronico.Tests
{
    public class ClientesTests
    {
        public ClientesTests()
        {
            Banco.Novo();
            Geral.VerificaAtualizacao();
        }

        [Fact]
        public void Cnpjs_IncluiRecusaVazioEExclui()
        {
            Assert.Equal("0", Persistencia.GravaCNPJCliente("12345678000195"));
            Assert.Equal("1", Persistencia.GravaCNPJCliente(""));
            Assert.Equal(new long[] { 12345678000195 }, Persistencia.BuscaCNPJS());
            Assert.Equal("12345678000195", Persistencia.BuscaClientes().Single().Cnpj);

            // Removing the only client leaves BuscaCNPJS with nothing to return.
            Persistencia.ExcluirCliente("12345678000195");

            Assert.Empty(Persistencia.BuscaCNPJS());
        }

        [Fact]
        public void Cadastros_TrazDoDistribuidorOCatalogoEOClienteDoCnpj()
        {
            // The CNPJ must be registered first, because Cadastros imports only the catalog client
            // matching it.
            Persistencia.GravaCNPJCliente("12345678000195");

            new ClAtualizar(Geral.DirAtu).Cadastros();

            Cliente Cli = Persistencia.BuscaClientes().Single();
            Assert.Equal(1, Cli.Codigo);
            Assert.Equal("12345678000195", Cli.Cnpj);
            Assert.Equal(5000, Cli.Limite);
            Assert.Equal(4200.5, Cli.Saldo);
            Assert.Equal("14", Persistencia.ExecuteScalar("SELECT count(*) FROM Produtos WHERE Preco_Prod > 0"));
            // The price comes back as text with a comma as the decimal separator.
            Assert.Equal("8,9", Persistencia.ExecuteScalar("SELECT Preco_Prod FROM Produtos WHERE CodProd_Prod = '1'"));
            Assert.Equal(new[] { "101", "102", "GERAL" }, Persistencia.BuscarPromocoes().Select(p => p.CodPromocao));
            Assert.Equal("13", Persistencia.ExecuteScalar("SELECT count(*) FROM Prom_Produto"));
            Assert.Equal("28", Persistencia.ExecuteScalar("SELECT count(*) FROM Precos"));
            Assert.Equal("1", Persistencia.ExecuteScalar("SELECT count(*) FROM CONDCLI WHERE CodCli_cci = 1"));
            Assert.Equal("1", Persistencia.ExecuteScalar("SELECT count(*) FROM Restricoes WHERE CodCli_rest = 1"));
            // The plan description keeps its trailing space as read from the catalog.
            Assert.Equal("PLANO PADRAO ", Persistencia.ExecuteScalar("SELECT Descricao_pla FROM Planos"));
        }

        [Fact]
        public void Cadastros_PlanoSemDescontoEntraEDistribuidorForaDoArNaoTiraOsClientes()
        {
            File.WriteAllText("CatalogoPlanoSemDesconto.xml", File.ReadAllText("Catalogo.xml").Replace("<Desconto>0.0</Desconto><Cnpj>", "<Cnpj>"));
            // Recreating the database drops the upgraded schema, so the upgrade has to run again
            // before Cadastros.
            Banco.Novo("CatalogoPlanoSemDesconto.xml");
            Geral.VerificaAtualizacao();
            Persistencia.GravaCNPJCliente("12345678000195");

            new ClAtualizar(Geral.DirAtu).Cadastros();

            Assert.Equal("0", Persistencia.ExecuteScalar("SELECT AcDesc_pla FROM Planos"));

            // With the server stopped, Cadastros throws. Record.Exception absorbs the throw so the
            // test can check that earlier data survived: client 1 with its balance, and all 14
            // products.
            Banco.Servidor.Parar();
            // A mensagem do erro, sem tela, não abre: a exceção dela sai de Cadastros.
            Record.Exception(() => new ClAtualizar(Geral.DirAtu).Cadastros());

            Cliente Cli = Persistencia.BuscaClientes().Single();
            Assert.Equal(1, Cli.Codigo);
            Assert.Equal(4200.5, Cli.Saldo);
            Assert.Equal("14", Persistencia.ExecuteScalar("SELECT count(*) FROM Produtos"));
        }
    }
}
