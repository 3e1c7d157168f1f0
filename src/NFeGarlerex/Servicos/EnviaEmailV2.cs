/*
 * Builds and sends an e-mail with MimeKit and MailKit. EnviarEmailV2 trims the inputs and splits
 * the recipient, BCC and attachment lists. It validates them with ValidarEnviarEmailV2 and checks
 * the license against the normalized CNPJ/CPF. It then composes a MimeMessage and sends it over an
 * SmtpClient whose connection mode comes from tipoCriptografia. Status codes report the outcome:
 * 7100 for success, 7102 to 7113 for validation errors, 7115 for any caught exception while
 * sending. A true result means sending was attempted; cStat says whether it worked.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using MimeKit;
using MailKit.Net.Smtp;
using MailKit.Security;
using NFeGarlerex.Ferramentas;
using static NFeGarlerex.Ferramentas.ManipulaArquivo;
using static NFeGarlerex.Ferramentas.ValidaLicenca;

namespace NFeGarlerex.Servicos
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    internal class EnviaEmailV2
    {
        internal bool EnviarEmailV2(string emailRemetente, string nomeRemetente, string emailsDestinatario, string emailsBCC, string assunto, string mensagem, string anexo, string smtpCliente, int smtpPorta, string smtpUsuario, string smtpSenha, int tipoCriptografia, int HTML, int confirmacao, int timeOut, out int cStat, out string msgResultado, string cnpjcpf, string licenca)
        {
            emailRemetente = emailRemetente.Trim();
            nomeRemetente = nomeRemetente.Trim();
            emailsDestinatario = emailsDestinatario.Trim();
            emailsBCC = emailsBCC.Trim();
            assunto = assunto.Trim();
            mensagem = mensagem.Trim();
            anexo = anexo.Trim();
            smtpCliente = smtpCliente.Trim();
            smtpUsuario = smtpUsuario.Trim();
            smtpSenha = smtpSenha.Trim();

            // A timeout of zero becomes 180000. SmtpClient.Timeout is in milliseconds, so that is
            // three minutes. Other values, negative ones included, are used as given.
            if (timeOut == 0)
                timeOut = 180000;

            // The validator requires this normalized value to be 11 or 14 characters long, and it
            // is also what the license check receives.
            cnpjcpf = TrataDados.TratarCNPJCPF(cnpjcpf);

            msgResultado = "";

            char[] delim = new char[] { ';', ',' };
            string[] anexos = anexo.Split(delim, StringSplitOptions.RemoveEmptyEntries);
            string[] emailsDestinatarios = emailsDestinatario.Split(delim, StringSplitOptions.RemoveEmptyEntries);
            string[] emailsBCCs = emailsBCC.Split(delim, StringSplitOptions.RemoveEmptyEntries);

            // Validar dados passados por parâmetro
            if (ValidarEnviarEmailV2(ref msgResultado, emailRemetente, emailsDestinatarios, emailsBCCs, assunto, mensagem, anexos, smtpCliente, smtpPorta, smtpUsuario, smtpSenha, tipoCriptografia, out cStat, cnpjcpf))
                return false;

            // The display name is joined only after validation, so the format check sees the bare
            // address and not "Name" <addr>; the name is quoted, so its punctuation is kept.
            if (!string.IsNullOrEmpty(nomeRemetente))
                emailRemetente = new MailboxAddress(nomeRemetente, emailRemetente).ToString();

            // Environment 1 is always passed here, whatever the caller uses elsewhere. If the
            // first license check fails, the message is cleared and the check is repeated once.
            // Only a second failure returns false, with the prefix added.
            if (!ValidaLicenca.ValidarLicenca(licenca, 1, Produto.NFeLibrary, out msgResultado, out cStat, exibirErro: true, cnpjcpf))
            {
                msgResultado = "";
                if (!ValidaLicenca.ValidarLicenca(licenca, 1, Produto.NFeLibrary, out msgResultado, out cStat, exibirErro: true, cnpjcpf))
                {
                    msgResultado = "NFSEnviarEmailV2: " + msgResultado;
                    return false;
                }
            }

            try
            {
                // Success values are set before sending. Every catch below overwrites both with
                // 7115, so the only way to keep 7100 is to finish without an exception.
                cStat = 7100;
                msgResultado = "NFeEnviaEmailv2: Email enviado";

                var mensagemEmail = new MimeMessage();
                // emailRemetente may by now hold a quoted display name plus the address.
                // MailboxAddress.Parse reads both parts back.
                mensagemEmail.From.Add(MailboxAddress.Parse(emailRemetente));

                // When confirmacao is 1, a Disposition-Notification-To header asks the recipient's
                // mail client for a read receipt sent to the sender. Any other value adds no
                // header.
                if (confirmacao == 1)
                    mensagemEmail.Headers.Add("Disposition-Notification-to", emailRemetente);

                foreach (string emailDestinatario in emailsDestinatarios)
                    mensagemEmail.To.Add(MailboxAddress.Parse(emailDestinatario));

                foreach (string emailBCC in emailsBCCs)
                    mensagemEmail.Bcc.Add(MailboxAddress.Parse(emailBCC));

                mensagemEmail.Subject = assunto;

                var builder = new BodyBuilder();

                // HTML 0 sets a plain-text body and 1 sets an HTML body. Any other value sets
                // neither body.
                if (HTML == 0)
                    builder.TextBody = mensagem;
                else if (HTML == 1)
                    builder.HtmlBody = mensagem;

                // Adiciona arquivos anexos

                foreach (string arquivo in anexos)
                    builder.Attachments.Add(arquivo);

                // The body and every attachment added from disk are combined here into the final
                // MIME body.
                mensagemEmail.Body = builder.ToMessageBody();

                using (var Cliente = new SmtpClient())
                {
                    // Encrypted connections may negotiate only TLS 1.2 or TLS 1.3.
                    Cliente.SslProtocols = System.Security.Authentication.SslProtocols.Tls13 | System.Security.Authentication.SslProtocols.Tls12;
                    Cliente.Timeout = timeOut;

                    // Mode 0 connects without encryption, 1 uses TLS from the start, 2 upgrades
                    // with STARTTLS, and 3 lets MailKit choose from the port. Values above 3 were
                    // rejected by validation.
                    switch (tipoCriptografia)
                    {
                        case 0:
                            Cliente.Connect(smtpCliente, smtpPorta, SecureSocketOptions.None);
                            break;
                        case 1:
                            Cliente.Connect(smtpCliente, smtpPorta, SecureSocketOptions.SslOnConnect);
                            break;
                        case 2:
                            Cliente.Connect(smtpCliente, smtpPorta, SecureSocketOptions.StartTls);
                            break;
                        case 3:
                            Cliente.Connect(smtpCliente, smtpPorta, SecureSocketOptions.Auto);
                            break;
                    }

                    // Login is skipped only in mode 0. This matches the validator, which requires
                    // both user and password for every other mode.
                    if (tipoCriptografia != 0)
                        Cliente.Authenticate(smtpUsuario, smtpSenha);

                    Cliente.Send(mensagemEmail);
                    // Disconnect(true) sends QUIT to the server before the using block disposes
                    // the client.
                    Cliente.Disconnect(true);
                }
            }
            catch (NotSupportedException e)
            {
                msgResultado = "NFeEnviaEmailv2: " + e.Message;
                cStat = 7115;
            }
            catch (OperationCanceledException e)
            {
                msgResultado = "NFeEnviaEmailv2: " + e.Message;
                cStat = 7115;
            }
            catch (MailKit.Security.SslHandshakeException e)
            {
                msgResultado = "NFeEnviaEmailv2: " + e.Message;
                cStat = 7115;
            }
            catch (IOException e)
            {
                msgResultado = "NFeEnviaEmailv2: " + e.Message;
                cStat = 7115;
            }
            catch (SmtpCommandException)
            {
                // The command exception's own text is dropped and replaced by a fixed hint about
                // the sender name.
                msgResultado = "NFeEnviaEmailv2: Erro na configuração do SMTP! Verifique se o nome do remetente é válido.";
                cStat = 7115;
            }
            catch (SmtpProtocolException e)
            {
                msgResultado = "NFeEnviaEmailv2: " + e.Message;
                cStat = 7115;
            }
            catch (ArgumentNullException e)
            {
                msgResultado = "NFeEnviaEmailv2: " + e.Message;
                cStat = 7115;
            }
            catch (ArgumentOutOfRangeException e)
            {
                msgResultado = "NFeEnviaEmailv2: " + e.Message;
                cStat = 7115;
            }
            catch (ArgumentException e)
            {
                // This base ArgumentException handler comes after its two subclasses because C#
                // rejects a derived catch placed after its base.
                msgResultado = "NFeEnviaEmailv2: " + e.Message;
                cStat = 7115;
            }
            catch (TimeoutException e)
            {
                // Appends a hint about the network or the SMTP port to the timeout message.
                msgResultado = "NFeEnviaEmailv2: " + e.Message + " Possíveis causas são: problema na internet ou porta SMTP invalida.";
                cStat = 7115;
            }
            catch (Exception)
            {
                // Any other exception gets a fixed message about the SMTP user, without the
                // exception's own text.
                msgResultado = "NFeEnviaEmailv2: Falha ao enviar o e-mail! Verifique se o usuário SMTP é válido.";
                cStat = 7115;
            }
            // Returns true after a failed send as well; cStat 7115 marks that case.
            return true;
        }

        /// <summary>
        /// Returns true with cStat and msgResultado set at the first failed check. Order: sender
        /// present and well-formed (7102), at least one recipient (7103), each recipient and BCC
        /// well-formed (7102), subject (7104), body (7105), every attachment exists (7111), SMTP
        /// host (7107), non-zero port (7108), user and password unless mode 0 (7109), mode not
        /// above 3 (7112), CNPJ/CPF of 11 or 14 characters (7113).
        /// </summary>
        private bool ValidarEnviarEmailV2(ref string msgResultado, string emailRemetente, string[] emailsDestinatarios, string[] emailsBCCs, string assunto, string mensagem, string[] anexos, string smtpCliente, int smtpPorta, string smtpUsuario, string smtpSenha, int tipoCriptografia, out int cStat, string cnpjcpf)
        {
            if (string.IsNullOrEmpty(emailRemetente))
            {
                msgResultado = "NFeEnviaEmailv2: o e-mail do remetente deve ser informado.";
                cStat = 7102;
                return true;
            }

            // ValidaFormatoEmail may supply its own message. The generic text is used only when it
            // leaves msgResultado empty.
            if (!TrataDados.ValidaFormatoEmail(emailRemetente, out msgResultado))
            {
                if (string.IsNullOrEmpty(msgResultado))
                {
                    msgResultado = " O e-mail '" + emailRemetente + "' informado como sendo do remetente é inválido!";
                }
                cStat = 7102;
                return true;
            }

            if (emailsDestinatarios.Length == 0)
            {
                msgResultado = "NFeEnviaEmailv2: o e-mail do destinatário deve ser informado.";
                cStat = 7103;
                return true;
            }

            foreach (string emailDestinatario in emailsDestinatarios)
            {
                if (!TrataDados.ValidaFormatoEmail(emailDestinatario, out msgResultado))
                {
                    if (string.IsNullOrEmpty(msgResultado))
                    {
                        msgResultado = "O e-mail '" + emailDestinatario + "' informado como sendo do destinatário é inválido!";
                    }
                    cStat = 7102;
                    return true;
                }
            }

            foreach (string emailBCC in emailsBCCs)
            {
                if (!TrataDados.ValidaFormatoEmail(emailBCC, out msgResultado))
                {
                    if (string.IsNullOrEmpty(msgResultado))
                    {
                        msgResultado = "O e-mail '" + emailBCC + "' informado como sendo cópia oculta é inválido!";
                    }
                    cStat = 7102;
                    return true;
                }
            }

            if (string.IsNullOrEmpty(assunto))
            {
                msgResultado = "NFeEnviaEmailv2: o assunto do e-mail deve ser informado.";
                cStat = 7104;
                return true;
            }

            if (string.IsNullOrEmpty(mensagem))
            {
                msgResultado = "NFeEnviaEmailv2: a mensagem do e-mail deve ser informada.";
                cStat = 7105;
                return true;
            }

            if (anexos.Length > 0)
            {
                foreach (string arquivo in anexos)
                {
                    if (!File.Exists(arquivo))
                    {
                        // The message gives the number of listed attachments, not the missing
                        // file. With three files and one absent, it ends in ': 3'.
                        msgResultado = "NFeEnviaEmailv2: falha ao anexar os arquivos: " + anexos.Length;
                        cStat = 7111;
                        return true;
                    }
                }
            }

            if (string.IsNullOrEmpty(smtpCliente))
            {
                msgResultado = "NFeEnviaEmailv2: o smtp cliente remetente deve ser informado.";
                cStat = 7107;
                return true;
            }

            if (smtpPorta == 0)
            {
                msgResultado = "NFeEnviaEmailv2: a porta smtp deve ser informada.";
                cStat = 7108;
                return true;
            }

            if (string.IsNullOrEmpty(smtpUsuario) && tipoCriptografia != 0)
            {
                msgResultado = "NFeEnviaEmailv2: o usuário do smtp deve ser informado.";
                cStat = 7109;
                return true;
            }

            if (string.IsNullOrEmpty(smtpSenha) && tipoCriptografia != 0)
            {
                msgResultado = "NFeEnviaEmailv2: a senha do smtp deve ser informado.";
                cStat = 7109;
                return true;
            }

            // Only values above 3 are rejected here.
            if (tipoCriptografia > 3)
            {
                msgResultado = "NFeEnviaEmailv2: tipo de criptografia informada não é válida. Informe 0-sem criptografia, 1-SSL, 2-STARTTLS ou 3-AUTO.";
                cStat = 7112;
                return true;
            }

            // The length refers to the value after TratarCNPJCPF in the caller. Both 11 and 14
            // characters are accepted.
            if (string.IsNullOrEmpty(cnpjcpf) || (cnpjcpf.Length != 11 && cnpjcpf.Length != 14))
            {
                msgResultado = "NFeEnviaEmailv2: CNPJ/CPF do licenciado não é válido ou não foi informado.";
                cStat = 7113;
                return true;
            }
            cStat = 0;
            return false;
        }
    }
}
