/*
 * SOAP client for the update service. The constructor reads the endpoint from the executable's
 * configuration file. Each method passes its arguments to SoapHttpClientProtocol.Invoke and casts
 * the reply parts back to their types. VerificarAtualizacao returns one boolean. BaixarAtualizacao
 * returns a string and also replaces its ref version argument with a second reply value.
 */
namespace PedEletronico.AtuVersao
{
    using System.Web.Services;
    using System.Web.Services.Protocols;

    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="AtualizacaoSoap", Namespace="http://tempuri.org/")]
    public class Atualizacao : System.Web.Services.Protocols.SoapHttpClientProtocol
    {
        /// <remarks/>
        public Atualizacao()
        {
            // O endereço vem do App.config. No Mono, depois que System.Web.Services inicia num
            // AppDomain que não é o do processo (o dos testes), ConfigurationManager.AppSettings
            // fica vazio; OpenExeConfiguration continua lendo o arquivo.
            this.Url = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None).AppSettings.Settings["Atualizacao"].Value;
        }
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/VerificarAtualizacao", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool VerificarAtualizacao(int sistema, int versao)
        {
            // Invoke matches this array by position against the method's parameters, so the order
            // sistema, versao must follow the signature.
            object[] results = this.Invoke("VerificarAtualizacao", new object[] {
                        sistema,
                        versao});
            return ((bool)(results[0]));
        }
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/BaixarAtualizacao", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string BaixarAtualizacao(int sistema, ref int versao)
        {
            object[] results = this.Invoke("BaixarAtualizacao", new object[] {
                        sistema,
                        versao});
            // The ref parameter comes back as results[1], after the return value at index 0. The
            // caller's versao is overwritten with the number the server reports, so a call passing
            // 3 ends holding the server's version instead.
            versao = ((int)(results[1]));
            return ((string)(results[0]));
        }
    }
}
