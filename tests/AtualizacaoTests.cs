/*
 * Checks two things. First, the schema upgrade in Geral.VerificaAtualizacao brings a fresh
 * database to version 25 and changes nothing when run again. Second, the software check in
 * Controle leaves the stored version alone until an installer is served, then records the new
 * version and copies the file. The constructor calls Banco.Novo, so each test starts from a
 * rebuilt database and a restarted distributor server.
 */
using System.ComponentModel;
using System.IO;
using Xunit;

namespace PedEletronico.Tests
{
    public class AtualizacaoTests
    {
        /// <summary>
        /// xUnit builds a new instance for every Fact, so this reset runs before each test, not
        /// once per class.
        /// </summary>
        public AtualizacaoTests()
        {
            Banco.Novo();
        }

        [Fact]
        public void Inicio_LevaOBancoDoEsquemaAVersao25EUmaSegundaVezNaoMudaNada()
        {
            Geral.VerificaAtualizacao();

            Assert.Equal("25", Persistencia.BuscaConfig("W_Versao"));
            string Esquema = Persistencia.ExecuteScalar("SELECT group_concat(sql, ';') FROM sqlite_master");
            // Each entry is a column or table that an upgrade step adds. Searching the joined
            // CREATE statements fails if any step was skipped.
            foreach (string Coluna in new[] { "Saldo_cli", "MinimoGeral_cli", "DtAlvara_cli", "DtAlvaraFunc_cli", "Cnpj_pla", "ValorItem", "NumPedCli", "Composicao_Prod", "DtValidade_Prod", "DtIni_ppo", "DtFim_ppo", "CREATE TABLE Restricoes", "CREATE TABLE TMPPEDIDO" })
                Assert.Contains(Coluna, Esquema);
            // Saldo_cli must appear in exactly two schema entries. A step that added it somewhere
            // else would change this count.
            Assert.Equal("2", Persistencia.ExecuteScalar("SELECT count(*) FROM sqlite_master WHERE sql LIKE '%Saldo_cli%'"));

            // A second run must be a no-op. The schema text has to match the earlier capture, and
            // ConfigGeral must still hold one row, not a second inserted one.
            Geral.VerificaAtualizacao();

            Assert.Equal(Esquema, Persistencia.ExecuteScalar("SELECT group_concat(sql, ';') FROM sqlite_master"));
            Assert.Equal("1", Persistencia.ExecuteScalar("SELECT count(*) FROM ConfigGeral"));
        }

        [Fact]
        public void Versao_SemNovaNaoMudaNadaEANovaEBaixadaERegistrada()
        {
            Geral.VerificaAtualizacao();
            // Version 7 is recorded as installed. With no installer folder served, the check
            // returns false and keeps 7.
            Persistencia.GravaConfig("W_VersaoSoftware", "7");

            Assert.False(new Controle().VerificaAtualizacao());
            Assert.Equal("7", Persistencia.BuscaConfig("W_VersaoSoftware"));

            Directory.CreateDirectory(Path.Combine("Atualizacoes", "13"));
            File.WriteAllBytes(Path.Combine("Atualizacoes", "13", "8.exe"), new byte[] { 77, 90 });
            try
            {
                // O instalador baixado é um programa Windows: aqui ele não pode ser iniciado.
                Assert.Throws<Win32Exception>(() => new Controle().Atualiza());
            }
            finally
            {
                // The delete runs in finally, so a failed assertion does not leave the installer
                // for the next test's server.
                Directory.Delete("Atualizacoes", true);
            }
            Assert.Equal("8", Persistencia.BuscaConfig("W_VersaoSoftware"));
            // The downloaded bytes are written unchanged to the install path.
            Assert.Equal(new byte[] { 77, 90 }, File.ReadAllBytes("C:\\TORVANIX\\Atualizacao.exe"));
        }
    }
}
