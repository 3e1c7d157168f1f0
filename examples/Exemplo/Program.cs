using System;
using NFe_DLL.Dll;

namespace Exemplo
{
    /// <summary>
    /// Does the COM host's part: creates NFeDLL through its COM interface, checks the CNPJ given as
    /// the argument and reads the version information of the loaded Garlerex.dll.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string cnpj = args.Length > 0 ? args[0] : "11.222.333/0001-81";
            INFeDLL dll = new NFeDLL();

            Console.WriteLine("ValidarCNPJ(" + cnpj + "): " + (dll.ValidarCNPJ(cnpj) ? "válido" : "inválido"));

            string arquivo = typeof(NFeDLL).Assembly.Location;
            bool ok = dll.PegarInfoArquivo(ref arquivo, out string versao, out string data, out string alteracao, out string msg);
            Console.WriteLine("PegarInfoArquivo(" + arquivo + "): " + msg);
            if (ok)
                Console.WriteLine("  versão " + versao + ", criado em " + data + ", alterado em " + alteracao);
            return ok ? 0 : 1;
        }
    }
}
