using Xunit;

namespace PedEletronico.Tests
{
    public class AtualizacaoTests
    {
        public AtualizacaoTests()
        {
            Banco.Novo();
        }

        [Fact]
        public void Inicio_LevaOBancoDoEsquemaAVersao25EUmaSegundaVezNaoMudaNada()
        {
            Geral.VerificaAtualizacao();

            Assert.Equal("25", Persistencia.BuscaConfig("W_Versao"));
            string Esquema = Banco.Valor("SELECT group_concat(sql, ';') FROM sqlite_master");
            foreach (string Coluna in new[] { "Saldo_cli", "MinimoGeral_cli", "DtAlvara_cli", "DtAlvaraFunc_cli", "Cnpj_pla", "ValorItem", "NumPedCli", "Composicao_Prod", "DtValidade_Prod", "DtIni_ppo", "DtFim_ppo", "CREATE TABLE Restricoes", "CREATE TABLE TMPPEDIDO" })
                Assert.Contains(Coluna, Esquema);
            Assert.Equal("2", Banco.Valor("SELECT count(*) FROM sqlite_master WHERE sql LIKE '%Saldo_cli%'"));

            Geral.VerificaAtualizacao();

            Assert.Equal(Esquema, Banco.Valor("SELECT group_concat(sql, ';') FROM sqlite_master"));
            Assert.Equal("1", Banco.Valor("SELECT count(*) FROM ConfigGeral"));
        }
    }
}
