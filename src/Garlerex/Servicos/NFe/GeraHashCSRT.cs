using System;
using Garlerex.Servicos.NFe;
using NFe_Util_2G;
using NFeGarlerex.Ferramentas;

namespace Garlerex.Servicos.NFe
{
    /// <summary>
    /// Classe que gera o grupo de informações do responsável técnico (infRespTec) da NF-e
    /// </summary>
    class GeraHashCSRT
    {
      
        ///-----------------------------------------------------------------
        /// <sumary>
        /// função que gera atributo de grupo de informações do Código de Resposta Seguro Técnico - CST
        /// versão 2.0.0
        /// </sumary>
        ///
        /// <param name="CNPJ">(parâmetro entrada) CNPJ do emissor da NF-e</param>
        /// <param name="xContato">(parâmetro entrada) nome do Contato para verificação da NF-e</param>
        /// <param name="email">(parâmetro entrada) e-mail do Contato para verificação da NF-e</param>
        /// <param name="fone">(parâmetro entrada) telefone do Contato para verificação da NF-e</param>
        /// <param name="IdCSRT">(parâmetro entrada) Identificador da CST - versão da estrutura
        /// No exemplo (001) acima foi definido o valor 001 para o Identificador de CST.</param>
        /// <param name="CSRT">(parâmetro entrada) Código da CST versão 2.0.0</param>
        /// <param name="chaveNFes">(parâmetro entrada) relação de chaves de NF-e separadas por (,) vírgula</param>
        /// <param name="msgResultado">(parâmetro saída) mensagem com resultado geral da operação</param>
        /// <param name="XMLGrupoInformacao">(parâmetro saída) atributo de grupo infRespTec</param>
        internal bool GerarHashCSRT(string CNPJ, string xContato, string email, string fone, string IdCSRT, string CSRT, string chaveNFes,
                                         out string msgResultado, out string XMLGrupoInformacao)
        {
            // Every input is trimmed or normalised before validation, so a value made only of
            // spaces counts as missing; a null argument throws here, before validation runs.
            CNPJ = TrataDados.TratarCNPJCPF(CNPJ);
            xContato = xContato.Trim();
            email = email.Trim();
            fone = TrataDados.RetornaApenasNumeros(fone);
            IdCSRT = IdCSRT.Trim();
            chaveNFes = chaveNFes.Trim();
            CSRT = CSRT.Trim();

            msgResultado = "";
            XMLGrupoInformacao = "";
            // The validator returns true when a parameter is missing, so true here means failure
            // and the method returns false with msgResultado set.
            if (ValidarGerarHashCSRT(ref msgResultado, CNPJ, xContato, email, fone)) return false;        

            // IdCSRT, CSRT and chaveNFes are passed on without any check of their own; only CNPJ,
            // contact, e-mail and phone are required.
            Util util = new Util();
            XMLGrupoInformacao = util.infRespTec(CNPJ, xContato, email, fone, IdCSRT, CSRT, chaveNFes);

            return true;
            
        }


        /// <summary>
        /// Returns true on the first missing parameter and writes its message; returns false when
        /// all four are present. The messages carry the prefix "NFeGeraDANFe:", not the name of
        /// this method.
        /// </summary>
        private bool ValidarGerarHashCSRT(ref string msgResultado, string CNPJ, string xContato, string email, string fone)
        {
            if (string.IsNullOrEmpty(CNPJ))
            {
                msgResultado = "NFeGeraDANFe: parâmetro sCNPJ não foi informado!";
                return true;
            }
            if (string.IsNullOrEmpty(xContato))
            {
                msgResultado = "NFeGeraDANFe: parâmetro sxContato não foi informado!";
                return true;
            }
            if (string.IsNullOrEmpty(email))
            {
                msgResultado = "NFeGeraDANFe: parâmetro semail não foi informado!";
                return true;
            }
            if (string.IsNullOrEmpty(fone))
            {
                msgResultado = "NFeGeraDANFe: parâmetro sfone não foi informado!";
                return true;
            }
            return false;
        }

    }
}
