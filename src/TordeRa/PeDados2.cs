/*
 * SOAP client for the distributor's data service. Each method wraps its arguments in an object
 * array and sends them with SoapHttpClientProtocol.Invoke, in the document/literal wrapped style
 * its attribute declares. It then casts element 0 of the reply to the declared type. The results
 * are a DataSet for an array of CNPJs, an integer code for a sent Pedido, and an integer status
 * plus a DataTable for an order number and client code.
 */
namespace PedEletronico.TordeRa
{
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Data;

    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="PeDados2Soap", Namespace="http://tempuri.org/")]
    public class PeDados2 : System.Web.Services.Protocols.SoapHttpClientProtocol
    {
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/BuscarDadosGeral", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet BuscarDadosGeral(long[] cnpjs)
        {
            // The CNPJ array is a single argument, so it sits inside the outer object array
            // instead of being spread into it.
            object[] results = this.Invoke("BuscarDadosGeral", new object[] {
                        cnpjs});
            return ((System.Data.DataSet)(results[0]));
        }
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/EnviarPedido", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int EnviarPedido(Pedido ped)
        {
            // The Pedido is serialized by XmlSerializer as the ped element, so its public members
            // must be serializable for the call to go out.
            object[] results = this.Invoke("EnviarPedido", new object[] {
                        ped});
            return ((int)(results[0]));
        }
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetStatusRetorno", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int GetStatusRetorno(int numero, int codCliente)
        {
            object[] results = this.Invoke("GetStatusRetorno", new object[] {
                        numero,
                        codCliente});
            return ((int)(results[0]));
        }
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/BuscaRetorno", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataTable BuscaRetorno(int numero, int codCliente)
        {
            // The table is returned as deserialized from the reply; element 0 is the only part
            // read.
            object[] results = this.Invoke("BuscaRetorno", new object[] {
                        numero,
                        codCliente});
            return ((System.Data.DataTable)(results[0]));
        }
    }
}
