// Stand-in for the outside library NFe_Util_2G (class Util): e-mail, DANFE and XML validation.
// Only the members that src/ calls, with the signatures its callers need.
using System;

namespace NFe_Util_2G
{
    public partial class Util
    {
        // 1 call site(s): src/NFeGarlerex/Servicos/EnviaEmail.cs:46
        public int EnvEmail2(string emailRemetente, string nomeRemetente, string emailsDestinatarios, string emailBCCs, string assunto, string mensagem, string anexos, string SMTP, string portaSMTP, string SSL, string SMTPUsuario, string SMTPSenha, string HTML, string confirmacao, ref string msgResultado, string timeOut)
        {
            throw new NotImplementedException("E-mail, DANFE, XML validation, and the licence-bound and GTIN jobs");
        }

        // 2 call site(s): src/NFeGarlerex/Servicos/GeraPdfDANFE.cs:43, src/NFeGarlerex/Servicos/GeraPdfDANFE.cs:49
        public int geraPdfDANFE(string xmlBaseAssinado, string dadosEmissor, string quadroRecibo, string quadroFatura, string quadroISSQN, string DPEC, string separadorItem, string opcoesSaida, ref string msgResultado)
        {
            throw new NotImplementedException("E-mail, DANFE, XML validation, and the licence-bound and GTIN jobs");
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/ValidaXML.cs:28
        public int ValidaXML(string pathXML, int tipoXML, ref string msgResultado, ref int qtdeErros, ref string errosXML)
        {
            throw new NotImplementedException("E-mail, DANFE, XML validation, and the licence-bound and GTIN jobs");
        }
    }
}
