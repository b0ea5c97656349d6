using System;

namespace PedEletronico
{
    /// <summary>
    /// Representa um cliente do sistema
    /// </summary>
    public class Cliente
    {
        /// <summary>
        /// Plain data holder with no validation. TipoPrc, as a Byte, accepts only 0 to 255.
        /// </summary>
        public int Codigo { get; set; }
        public string RazSocial { get; set; }
        public string Cnpj { get; set; }
        public double Limite { get; set; }
        public string Status { get; set; }
        public string Condicao { get; set; }
        public Byte TipoPrc { get; set; }
        public string CondCli { get; set; }
        public double Compras { get; set; }
        public double Saldo { get; set; }
        /// <summary>
        /// Both permit dates are kept as text, so nothing here parses or checks them.
        /// </summary>
        public string DtAlvara { get; set; }
        public string DtAlvaraFunc { get; set; }
    }
    /// <summary>
    /// CodPromocao is text because promotion codes include non-numeric ones such as "GERAL".
    /// </summary>
    public class ProdPromocao
    {
        /// <summary>
        /// Codigo da Promoção do Produto.
        /// </summary>
        public string CodPromocao { get; set; }
        /// <summary>
        /// Codigo do produto Promocionado
        /// </summary>
        public int CodProduto { get; set; }
        /// <summary>
        /// Desconto em porcentagem
        /// </summary>
        public double Desconto { get; set; }
        /// <summary>
        /// Data Inicio da Promoção.
        /// </summary>
        public DateTime DataIni { get; set; }
        /// <summary>
        /// DataFim da Promoção.
        /// </summary>
        public DateTime DataFim { get; set; }
        /// <summary>
        /// Quantidade de dias para pagamento.
        /// </summary>
        public int Prazo { get; set; }
        /// <summary>
        /// Valor Minimo necessario para que a promoção exista.
        /// </summary>
        public double Minimo { get; set; }


    }
}
