using System;
using System.Text.RegularExpressions;

namespace NFeGarlerex.Ferramentas
{
    /// <summary>
    /// Text clean-up and CNPJ, CPF and e-mail format checks.
    /// </summary>
    internal class TrataDados
    {
        /// <summary>
        /// Função que remove toda pontuação da string deixando apenas letras e números
        /// </summary>
        /// <param name="dados">String que deseja remover os caracteres</param>
        /// <returns></returns>
        public static string RetornaNumerosELetras(string dados)
        {
            return Regex.Replace(dados, @"[^a-zA-Z0-9]", "");
        }

        /// <summary>
        /// Função remove todos os caracteres da string deixando apenas os números
        /// </summary>
        /// <param name="dados">String que deseja remover os caracteres</param>
        /// <returns></returns>
        internal static string RetornaApenasNumeros(string dados)
        {
            return Regex.Replace(dados, @"[^\d]", "");
        }

        /// <summary>
        /// Realiza trativa o CNPJ/CPF
        /// </summary>
        internal static string TratarCNPJCPF(string dados)
        {
            bool retorno = false;
            if (RetornaApenasNumeros(dados).Length == 14)
            {
                retorno = ValidarCNPJ(dados);
            }
            else if (RetornaApenasNumeros(dados).Length == 11)
            {
                retorno = ValidarCPF(dados);
            }
            if (retorno)
            {
                return RetornaApenasNumeros(dados);
            }
            dados = dados.Replace(" ", "").Replace("/", "").Replace("-", "").Replace(".", "");
            return dados;
        }

        /// <summary>
        /// Função que valida o CNPJ
        /// </summary>
        /// <param name="CNPJ">O CNPJ pode estar somente com os números ou com . / -</param>
        /// <returns></returns>
        internal static bool ValidarCNPJ(string CNPJ)
        {
            if (String.IsNullOrWhiteSpace(CNPJ))
            {
                return false;
            }
            // Letters are kept here, so a 14-character value that includes letters reaches the
            // digit check.
            CNPJ = RetornaNumerosELetras(CNPJ);
            if (CNPJ.Length != 14)
            {
                return false;
            }

            int soma = 0, resto = 0;
            int[] multiplicador1 = { 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 };
            int[] multiplicador2 = { 6, 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 };

            string tempCNPJ = CNPJ.Substring(0, 12);
            string digito;
            for (int i = 0; i < multiplicador1.Length; i++)
            {
                // Subtracting 48 turns a digit character into its value; a letter gives a value
                // above 9.
                soma += (Convert.ToInt32(tempCNPJ[i]) - 48) * multiplicador1[i];
            }
            resto = soma % 11;

            // A remainder of 0 or 1 gives check digit 0; otherwise the digit is 11 minus the
            // remainder, for example remainder 3 gives 8.
            if (resto <= 1)
            {
                digito = "0";
            }
            else
            {
                digito = (11 - resto).ToString();
            }
            soma = 0;
            resto = 0;
            tempCNPJ = CNPJ.Substring(0, 13);
            for (int i = 0; i < multiplicador2.Length; i++)
            {
                soma += (Convert.ToInt32(tempCNPJ[i]) - 48) * multiplicador2[i];
            }
            resto = soma % 11;

            if (resto <= 1)
            {
                digito += "0";
            }
            else
            {
                digito += (11 - resto).ToString();
            }

            // Compares the full value with the first 12 characters followed by both computed
            // digits.
            return CNPJ.Equals(CNPJ.Substring(0, 12) + digito);
        }

        /// <summary>
        /// Função que valida o CPF
        /// </summary>
        /// <param name="CPF">O CPF pode estar somente com os números ou com . / -</param>
        /// <returns></returns>
        internal static bool ValidarCPF(string CPF)
        {
            string cpf = RetornaApenasNumeros(CPF);
            if (cpf.Length != 11) { return false; }

            int[] numeros = new int[11];

            // Safe because only digits are left and exactly 11 of them.
            for (int x = 0; x < 11; x++) {
                numeros[x] = Int32.Parse(cpf[x].ToString());
            }
            int soma = 0;

            // Valida 1o digito
            for (int i = 0; i < 9; i++){
                // The first digit uses weights 10 down to 2 on the first 9 digits. A remainder of
                // 0 or 1 requires 0; otherwise 11 minus the remainder, for example 4 requires 7.
                soma = soma + (10 - i) * numeros[i];
            }
            int resultado = soma % 11;

            if (resultado == 1 || resultado == 0)
            {
                if (numeros[9] != 0)
                {
                    return false;
                }
            }
            else
            {
                if (numeros[9]  != 11 - resultado)
                {
                    return false;
                }
            }

            // Valida 2o digito
            soma = 0;
    
            for (int i = 0; i < 10; i++)
            {
                // The second digit uses weights 11 down to 2 on the first 10 digits, including the
                // first check digit.
                soma = soma + (11 - i) * numeros[i];
            }
            resultado = soma % 11;

            if (resultado == 1 || resultado == 0)
            {
                if (numeros[10] != 0)
                {
                    return false;
                }
            }
            else
            {
                if (numeros[10] != 11 - resultado)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Função que valida o Email e retorna true caso seja um email válido
        /// </summary>
        /// <param name="email">Email que deseja realizar a validação</param>
        /// <param name="mensagemErro">Mensagem de erro caso a validação exceda o tempo limite</param>
        /// <returns></returns>
        internal static bool ValidaFormatoEmail(string email, out string mensagemErro)
        {
            // Requires exactly one "@", a dot after it, and no whitespace anywhere.
            const string padraoEmail = @"^[^@\s]+@[^@\s]+\.[^@\s]+$";
            // The 250 ms timeout ends long matches and returns false with a message instead of
            // blocking.
            TimeSpan TempoExpiracaoRegex = TimeSpan.FromMilliseconds(250);
            try
            {
                mensagemErro = "";
                // A null email throws at Trim, and that exception is not caught.
                return Regex.IsMatch(email.Trim(), padraoEmail, RegexOptions.IgnoreCase, TempoExpiracaoRegex);
            }
            catch (RegexMatchTimeoutException)
            {
                mensagemErro = "Excedido o tempo para validação! Operação cancelada.";
                return false;
            }
        }
    }
}
