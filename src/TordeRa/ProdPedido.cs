namespace PedEletronico.TordeRa
{
    using System.Xml.Serialization;

    /// <summary>
    /// Produto como aparece na tela de pedidos; viaja dentro de Produto (ProdPed) para o servidor.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class ProdPedido
    {
        public string Codigo { get; set; }
        public string Descricao { get; set; }
        public string Un { get; set; }
        public string Ramo { get; set; }
        public string Promocao { get; set; }
        public ulong Ean { get; set; }
        public double Valor { get; set; }
        public double Desconto { get; set; }
        public double Repasse { get; set; }
        public double PVenda2 { get; set; }
        public double PMaximo3 { get; set; }
        public int Estoque { get; set; }
        public int Quantidade { get; set; }
        public bool InPromocao { get; set; }
        /// <summary>
        /// Imagem da faixa de estoque (Resources.Est1, Est2 ou Est3); só existe na tela.
        /// </summary>
        [XmlIgnore]
        public object Imagem { get; set; }
    }
}
