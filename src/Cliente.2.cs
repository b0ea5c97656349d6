namespace PedEletronico
{
    public class Cliente
    {
        public int Codigo { get; set; }
        public string RazSocial { get; set; }
        public string Cnpj { get; set; }
        public double Limite { get; set; }
        public string Status { get; set; }
        public string Condicao { get; set; }
        public byte TipoPrc { get; set; }
        public string CondCli { get; set; }
        public double Compras { get; set; }
        public double Saldo { get; set; }
        public Cliente() { }
    }
}
