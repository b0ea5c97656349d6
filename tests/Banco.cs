using System.Configuration;
using System.Data.SQLite;
using System.IO;
using PedEletronico;
using Xunit;

// Os testes dividem o banco do programa (a conexão estática de Persistencia) e a porta do
// substituto do distribuidor: rodam um de cada vez.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PedEletronico.Tests
{
    /// <summary>
    /// Prepara cada teste como o programa começa: um banco novo, feito de src/Lorremex.sql no
    /// arquivo que Persistencia abre, e um substituto do distribuidor novo nos endereços do App.config.
    /// </summary>
    public static class Banco
    {
        public const string Arquivo = "C:\\LORREMEX\\Lorremex.s3db";
        public static Distribuidor.Servidor Servidor { get; private set; }

        public static void Novo(string Catalogo = "Catalogo.xml")
        {
            Persistencia.cnn.Close();
            File.Delete(Arquivo);
            using (SQLiteConnection Cnn = new SQLiteConnection("Data Source=" + Arquivo))
            {
                Cnn.Open();
                new SQLiteCommand(File.ReadAllText("Lorremex.sql"), Cnn).ExecuteNonQuery();
            }
            Persistencia.Connectar();
            Servidor?.Parar();
            Servidor = new Distribuidor.Servidor(Catalogo, "Atualizacoes");
            KeyValueConfigurationCollection Enderecos = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings;
            Servidor.Iniciar(new[] { Enderecos["PeDados2"].Value, Enderecos["Atualizacao"].Value });
        }
    }
}
