/*
 * Sends an e-mail by handing every setting, as text, to EnvEmail2 of NFe_Util_2G.Util. The
 * library's return code becomes cStat. The method returns false only when one of the three flag
 * parameters is not '0' or '1'; in that case cStat stays 0 and msgResultado explains the failure.
 */
using System;
using System.Runtime.InteropServices;
using NFeGarlerex.Ferramentas;

namespace NFeGarlerex.Servicos
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    internal class EnviaEmail
    {
        internal bool EnviarEmail(string emailRemetente, string nomeRemetente, string emailsDestinatarios, string emailBCCs, string assunto, string mensagem, string anexos, string SMTP, string portaSMTP, string SSL, string SMTPUsuario, string SMTPSenha, string HTML, string confirmacao, string timeOut, out int cStat, out string msgResultado)
        {
            emailRemetente = emailRemetente.Trim();
            nomeRemetente = nomeRemetente.Trim();
            emailsDestinatarios = emailsDestinatarios.Trim();
            emailBCCs = emailBCCs.Trim();
            assunto = assunto.Trim();
            mensagem = mensagem.Trim();
            anexos = anexos.Trim();
            SMTP = SMTP.Trim();
            portaSMTP = portaSMTP.Trim();
            SSL = SSL.Trim();
            SMTPUsuario = SMTPUsuario.Trim();
            SMTPSenha = SMTPSenha.Trim();
            HTML = HTML.Trim();
            confirmacao = confirmacao.Trim();
            timeOut = timeOut.Trim();

            // An empty or '0' timeout is replaced with the text '180000'. Any other value,
            // including non-numeric text, is passed to the library unchanged.
            if (timeOut == "0" || string.IsNullOrEmpty(timeOut))
                timeOut = "180000";

            cStat = 0;
            msgResultado = "";

            // True here means a flag failed validation, so the message is already set.
            if (ValidarEnviarEmail(ref msgResultado, SSL, HTML, confirmacao))
                return false;

            NFe_Util_2G.Util Biblioteca = new NFe_Util_2G.Util();

            cStat = Biblioteca.EnvEmail2(emailRemetente, nomeRemetente, emailsDestinatarios, emailBCCs, assunto, mensagem, anexos, SMTP, portaSMTP, SSL, SMTPUsuario, SMTPSenha, HTML, confirmacao, ref msgResultado, timeOut);
            return true;
        }

        /// <summary>
        /// SSL, HTML and confirmacao must each be exactly '0' or '1' after trimming, so values such
        /// as 'true' or '2' are rejected. The first bad flag sets the message and returns true.
        /// </summary>
        private bool ValidarEnviarEmail(ref string msgResultado, string SSL, string HTML, string confirmacao)
        {
            if (!SSL.Equals("0") && !SSL.Equals("1"))
            {
                msgResultado = "NFeEnviaEmail: o parâmetro iSSL deve ser 0 (não) ou 1 (sim).";
                return true;
            }

            if (!HTML.Equals("0") && !HTML.Equals("1"))
            {
                msgResultado = "NFeEnviaEmail: o parâmetro bHTML não foi informado ou é inválido.";
                return true;
            }

            if (!confirmacao.Equals("0") && !confirmacao.Equals("1"))
            {
                msgResultado = "NFeEnviaEmail: o parâmetro bConfirmacaoLeitura não foi informado ou é inválido.";
                return true;
            }
            return false;
        }
    }
}
