using System.Drawing;

namespace PedEletronico.Properties
{
    /// <summary>
    /// Imagens embutidas no programa. Est1, Est2 e Est3 são as marcas de estoque da tela de
    /// pedidos (acima de 10, nenhum, de 1 a 10); os arquivos são marcadores em branco.
    /// </summary>
    public static class Resources
    {
        public static readonly Bitmap Est1 = new Bitmap(typeof(Resources), "Est1.png");
        public static readonly Bitmap Est2 = new Bitmap(typeof(Resources), "Est2.png");
        public static readonly Bitmap Est3 = new Bitmap(typeof(Resources), "Est3.png");
    }
}
