using NFeGarlerex.Ferramentas;

namespace NFeGarlerex.Servicos
{
    /// <summary>
    /// Implementa os metodos da consulta dos dados do CNPJ
    /// </summary>
    class NFeConsultaDadosCNPJ : ConsultaDadosCNPJ
    {
        /// <summary>
        /// Delegates to the base lookup and fixes the product as NFeLibrary for the licence check.
        /// </summary>
        public bool NFeConsultarDadosCNPJ(string CNPJ, out string dadosEmpresa, out string msgErro, out int codRetorno, string token, string CNPJLicenciado, string chLicenca)
        {
            return ConsultarDadosCNPJ(CNPJ, out dadosEmpresa, out msgErro, out codRetorno, token, CNPJLicenciado, chLicenca, ValidaLicenca.Produto.NFeLibrary);
        }
    }
}
