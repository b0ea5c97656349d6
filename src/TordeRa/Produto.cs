namespace PedEletronico.TordeRa
{
    using System.Xml.Serialization;
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3221.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class Produto
    {

        private ulong eanField;

        private int quantidadeField;

        private string codProdClienteField;

        private string descricaoField;

        private double valorField;

        private double descontoField;

        private double pLiquidoField;

        private int quantAtendidaField;

        private string motivoField;

        private string promocaoField;

        private ProdPedido prodPedField;
        
        /// <remarks/>
        public ulong Ean
        {
            get
            {
                return this.eanField;
            }
            set
            {
                this.eanField = value;
            }
        }
        /// <remarks/>
        public int Quantidade
        {
            get
            {
                return this.quantidadeField;
            }
            set
            {
                this.quantidadeField = value;
            }
        }
        /// <remarks/>
        public string CodProdCliente
        {
            get
            {
                return this.codProdClienteField;
            }
            set
            {
                this.codProdClienteField = value;
            }
        }

        /// <remarks/>
        public string Descricao
        {
            get
            {
                return this.descricaoField;
            }
            set
            {
                this.descricaoField = value;
            }
        }
        /// <remarks/>
        public double Valor
        {
            get
            {
                return this.valorField;
            }
            set
            {
                this.valorField = value;
            }
        }
        /// <remarks/>
        public double Desconto
        {
            get
            {
                return this.descontoField;
            }
            set
            {
                this.descontoField = value;
            }
        }
        /// <remarks/>
        public double PLiquido
        {
            get
            {
                return this.pLiquidoField;
            }
            set
            {
                this.pLiquidoField = value;
            }
        }
        /// <remarks/>
        public int QuantAtendida
        {
            get
            {
                return this.quantAtendidaField;
            }
            set
            {
                this.quantAtendidaField = value;
            }
        }
        /// <remarks/>
        public string Motivo
        {
            get
            {
                return this.motivoField;
            }
            set
            {
                this.motivoField = value;
            }
        }
        /// <remarks/>
        public string Promocao
        {
            get
            {
                return this.promocaoField;
            }
            set
            {
                this.promocaoField = value;
            }
        }
        /// <remarks/>
        public ProdPedido ProdPed
        {
            get
            {
                return this.prodPedField;
            }
            set
            {
                this.prodPedField = value;
            }
        }
    }
}
