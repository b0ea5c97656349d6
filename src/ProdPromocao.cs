using System;

namespace PedEletronico
{
    public class ProdPromocao
    {
        public string CodPromocao { get; set; }
        public int CodProduto { get; set; }
        public double Desconto { get; set; }
        public DateTime DataIni { get; set; }
        public DateTime DataFim { get; set; }
        public int Prazo { get; set; }
        public double Minimo { get; set; }
        public ProdPromocao() { }
    }
}
