/*
 * One background thread accepts connections one at a time and speaks just enough SMTP to collect
 * messages; the test thread reads them through Recebidas and ends the sink with Dispose. The
 * received list is the state both threads share, and every access to it holds its lock. The
 * expected order is to build the sink, point the client at Porta, send, and then read Recebidas.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Garlerex.Tests
{
    /// <summary>
    /// A small SMTP sink on 127.0.0.1 (a free port) for the mail tests: it accepts every message and
    /// keeps its recipients (RCPT TO) and data. It stops by itself after the given seconds, or on Dispose.
    /// </summary>
    internal sealed class SmtpSink : IDisposable
    {
        internal sealed class Mensagem
        {
            internal readonly List<string> Destinatarios = new List<string>();
            internal string Dados = "";
        }

        /// <summary>
        /// Port 0 lets the system choose a free port; Porta reads the chosen one from LocalEndpoint
        /// once Start has run in the constructor.
        /// </summary>
        private readonly TcpListener escuta = new TcpListener(IPAddress.Loopback, 0);
        private readonly List<Mensagem> recebidas = new List<Mensagem>();
        private readonly DateTime limite;
        /// <summary>
        /// volatile because Dispose sets it on the test thread while Atender reads it on the
        /// listener thread.
        /// </summary>
        private volatile bool parar;

        internal SmtpSink(int segundos = 30)
        {
            limite = DateTime.Now.AddSeconds(segundos);
            escuta.Start();
            new Thread(Atender) { IsBackground = true }.Start();
        }

        internal int Porta => ((IPEndPoint)escuta.LocalEndpoint).Port;

        internal List<Mensagem> Recebidas
        {
            // Returns a copy taken under the lock, so the caller can enumerate it while the
            // listener thread appends; the Mensagem objects themselves are not copied.
            get { lock (recebidas) return new List<Mensagem>(recebidas); }
        }

        public void Dispose()
        {
            parar = true;
            // Stopping the listener makes a waiting Pending or Accept throw, and Atender swallows
            // that exception.
            escuta.Stop();
        }

        private void Atender()
        {
            try
            {
                while (!parar && DateTime.Now < limite)
                {
                    // Polling Pending every 20 ms instead of blocking in Accept lets the loop see
                    // parar and the time limit; a second client waits until the current
                    // conversation ends.
                    if (!escuta.Pending()) { Thread.Sleep(20); continue; }
                    using (TcpClient conexao = escuta.AcceptTcpClient())
                    {
                        conexao.ReceiveTimeout = conexao.SendTimeout = 10000;
                        Conversar(conexao.GetStream());
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is SocketException || ex is ObjectDisposedException || ex is InvalidOperationException) { }
            finally { escuta.Stop(); }
        }

        private void Conversar(NetworkStream fluxo)
        {
            var leitor = new StreamReader(fluxo, Encoding.UTF8);
            // UTF-8 without a byte order mark, CRLF line ends, and AutoFlush so each reply reaches
            // the client before the next read.
            var escritor = new StreamWriter(fluxo, new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true };
            var atual = new Mensagem();
            escritor.WriteLine("220 127.0.0.1 SMTP de teste");
            string linha;
            while ((linha = leitor.ReadLine()) != null)
            {
                // Commands are matched on their first four characters, case-insensitively: "rcpt
                // to:<a@b>" becomes RCPT.
                string comando = linha.Length < 4 ? linha.ToUpperInvariant() : linha.Substring(0, 4).ToUpperInvariant();
                if (comando == "RCPT")
                    atual.Destinatarios.Add(linha.Substring(linha.IndexOf('<') + 1, linha.IndexOf('>') - linha.IndexOf('<') - 1));
                if (comando == "DATA")
                {
                    escritor.WriteLine("354 envie os dados, termine com <CRLF>.<CRLF>");
                    var dados = new StringBuilder();
                    while ((linha = leitor.ReadLine()) != null && linha != ".")
                        dados.Append(linha.StartsWith(".") ? linha.Substring(1) : linha).Append("\r\n");
                    atual.Dados = dados.ToString();
                    lock (recebidas) recebidas.Add(atual);
                    // A fresh Mensagem keeps a second transaction on the same connection separate.
                    atual = new Mensagem();
                }
                if (comando == "QUIT")
                {
                    escritor.WriteLine("221 ate logo");
                    return;
                }
                // Every command that reaches this line is answered with 250, including DATA after
                // its body, which is the acceptance reply the client waits for.
                escritor.WriteLine(comando == "EHLO" || comando == "HELO" ? "250 127.0.0.1" : "250 OK");
            }
        }
    }
}
