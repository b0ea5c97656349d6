namespace PedEletronico.TordeRa
{
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3221.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class Pedido
    {
        private string nomeArqField;
        
        private int codClienteField;
        
        private ulong cnpjClienteField;
        
        private string tipoFaturamentoField;
        
        private string apontadorField;
        
        private string controleField;

        private string codProjetoField;

        private ulong numeroPedidoField;
        
        private ulong cnpjDistField;
        
        
        
        private string tipoPagamentoField;
        
        private string codPrazoField;
        
        private int prazoField;
        
        private ulong numPedidoBonifField;
        
        private ulong numPedClienteField;
        
        private string dataGerPedidoField;

        private string horaGerPedidoField;

        private double valorTotalField;
        
        private int numeroField;

        private Produto[] itensField;

        private int statusPedField;
        
        private int statusRetField;

        private byte selField;

        private int codVendField;

        private byte tipoPrecoField;

        private bool d1Field;

        private bool d2Field;
        /// <remarks/>
        public string NomeArq
        {
            get
            {
                return this.nomeArqField;
            }
            set
            {
                this.nomeArqField = value;
            }
        }
        /// <remarks/>
        public int CodCliente
        {
            get
            {
                return this.codClienteField;
            }
            set
            {
                this.codClienteField = value;
            }
        }
        /// <remarks/>
        public ulong CnpjCliente
        {
            get
            {
                return this.cnpjClienteField;
            }
            set
            {
                this.cnpjClienteField = value;
            }
        }
        /// <remarks/>
        public string TipoFaturamento
        {
            get
            {
                return this.tipoFaturamentoField;
            }
            set
            {
                this.tipoFaturamentoField = value;
            }
        }
        /// <remarks/>
        public string Apontador
        {
            get
            {
                return this.apontadorField;
            }
            set
            {
                this.apontadorField = value;
            }
        }
        /// <remarks/>
        public string Controle
        {
            get
            {
                return this.controleField;
            }
            set
            {
                this.controleField = value;
            }
        }
        /// <remarks/>
        public string CodProjeto
        {
            get
            {
                return this.codProjetoField;
            }
            set
            {
                this.codProjetoField = value;
            }
        }
        /// <remarks/>
        public ulong NumeroPedido
        {
            get
            {
                return this.numeroPedidoField;
            }
            set
            {
                this.numeroPedidoField = value;
            }
        }
        
        /// <remarks/>
        public ulong CnpjDist
        {
            get
            {
                return this.cnpjDistField;
            }
            set
            {
                this.cnpjDistField = value;
            }
        }
        /// <remarks/>
        public string TipoPagamento
        {
            get
            {
                return this.tipoPagamentoField;
            }
            set
            {
                this.tipoPagamentoField = value;
            }
        }
        /// <remarks/>
        public string CodPrazo
        {
            get
            {
                return this.codPrazoField;
            }
            set
            {
                this.codPrazoField = value;
            }
        }
        /// <remarks/>
        public int Prazo
        {
            get
            {
                return this.prazoField;
            }
            set
            {
                this.prazoField = value;
            }
        }
        /// <remarks/>
        public ulong NumPedidoBonif
        {
            get
            {
                return this.numPedidoBonifField;
            }
            set
            {
                this.numPedidoBonifField = value;
            }
        }
        /// <remarks/>
        public ulong NumPedCliente
        {
            get
            {
                return this.numPedClienteField;
            }
            set
            {
                this.numPedClienteField = value;
            }
        }
        /// <remarks/>
        public string DataGerPedido
        {
            get
            {
                return this.dataGerPedidoField;
            }
            set
            {
                this.dataGerPedidoField = value;
            }
        }
        /// <remarks/>
        public string HoraGerPedido
        {
            get
            {
                return this.horaGerPedidoField;
            }
            set
            {
                this.horaGerPedidoField = value;
            }
        }
        /// <remarks/>
        public double ValorTotal
        {
            get
            {
                return this.valorTotalField;
            }
            set
            {
                this.valorTotalField = value;
            }
        }
        /// <remarks/>
        public int Numero
        {
            get
            {
                return this.numeroField;
            }
            set
            {
                this.numeroField = value;
            }
        }
        /// <remarks/>
        public Produto[] Itens
        {
            get
            {
                return this.itensField;
            }
            set
            {
                this.itensField = value;
            }
        }
        /// <remarks/>
        public int StatusPed
        {
            get
            {
                return this.statusPedField;
            }
            set
            {
                this.statusPedField = value;
            }
        }
        /// <remarks/>
        public int StatusRet
        {
            get
            {
                return this.statusRetField;
            }
            set
            {
                this.statusRetField = value;
            }
        }
        /// <remarks/>
        public byte Sel
        {
            get
            {
                return this.selField;
            }
            set
            {
                this.selField = value;
            }
        }
        /// <remarks/>
        public int CodVend
        {
            get
            {
                return this.codVendField;
            }
            set
            {
                this.codVendField = value;
            }
        }
        /// <remarks/>
        public byte TipoPreco
        {
            get
            {
                return this.tipoPrecoField;
            }
            set
            {
                this.tipoPrecoField = value;
            }
        }
        /// <remarks/>
        public bool D1
        {
            get
            {
                return this.d1Field;
            }
            set
            {
                this.d1Field = value;
            }
        }
        /// <remarks/>
        public bool D2
        {
            get
            {
                return this.d2Field;
            }
            set
            {
                this.d2Field = value;
            }
        }
    }
}
