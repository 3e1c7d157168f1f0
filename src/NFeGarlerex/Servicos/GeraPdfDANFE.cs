/*
 * Produces a DANFE PDF from an NF-e XML file through Util.geraPdfDANFE. GerarPdfDANFE trims its
 * inputs, validates the option letters and the file path, and reads the file as text. It then
 * appends a footer option when none is given and calls the generator. If the first call returns
 * 7908, it reads the file again with ANSI decoding and tries once more. The outcome comes back
 * through cStat and msgResultado.
 */
namespace NFeGarlerex.Servicos
{
    using NFe_Util_2G;
    using NFeGarlerex.Ferramentas;
    using System;
    using System.IO;

    internal class GeraPdfDANFE
    {
        /// <summary>
        /// Returns false only when validation fails, leaving cStat at 0; after the generator has
        /// run it returns true whatever cStat holds. Every string argument must be non-null,
        /// because each one is trimmed first.
        /// </summary>
        internal Boolean GerarPdfDANFE(string arquivoXMLPathOrigem, string dadosEmissor, string quadroRecibo, string quadroFatura, string quadroISSQN, string DPEC, string separadorItem, string opcoesSaida,out Int32 cStat, out string msgResultado)
        {
            // Trata os textos dos parametros (remove espaços no inicio e final)
            arquivoXMLPathOrigem = arquivoXMLPathOrigem.Trim();
            dadosEmissor = dadosEmissor.Trim();
            quadroRecibo = quadroRecibo.Trim();
            quadroFatura = quadroFatura.Trim();
            quadroISSQN = quadroISSQN.Trim();
            opcoesSaida = opcoesSaida.Trim();
            DPEC = DPEC.Trim();
            separadorItem = separadorItem.Trim();
            msgResultado = "";
            cStat = 0;

            //Valida algumas variaveis necessarias
            if (ValidarGerarPdfDANFE(ref msgResultado, arquivoXMLPathOrigem, quadroRecibo, quadroFatura, quadroISSQN, separadorItem))
                return false;

            string xmlBaseAssinado = File.ReadAllText(arquivoXMLPathOrigem);//Usa a codificación UTF8 como padrão
            // The footer option is added only when the caller's options have no "[RODAPE" tag; its
            // text includes the current year from DateTime.Now.
            if (!opcoesSaida.Contains("[RODAPE"))
                opcoesSaida += "[RODAPE=DANFe gerado usando a NFeLibrary - Garlerex Gestao da Informacao - www.garlerex.example - (C) " + DateTime.Now.Year + "- Todos os direitos reservados.]";

            Util util = new Util();
            cStat = util.geraPdfDANFE(xmlBaseAssinado, dadosEmissor, quadroRecibo, quadroFatura, quadroISSQN, DPEC, separadorItem, opcoesSaida, ref msgResultado);
            // On 7908 the file is re-read with Util.LeArquivoANSI and generation is tried once
            // more. The cStat and msgResultado set by that read are overwritten by the second
            // call, so the caller sees only the retry's result.
            if (cStat == 7908)
            {
                xmlBaseAssinado = util.LeArquivoANSI(arquivoXMLPathOrigem, ref cStat, ref msgResultado);
                cStat = util.geraPdfDANFE(xmlBaseAssinado, dadosEmissor, quadroRecibo, quadroFatura, quadroISSQN, DPEC, separadorItem, opcoesSaida, ref msgResultado);
            }

            return true;
        }
        /// <summary>
        /// Compares the option letters case-insensitively and stops at the first failure. The
        /// file's existence is checked last, so a bad option is reported even when the file is also
        /// missing.
        /// </summary>
        private Boolean ValidarGerarPdfDANFE(ref string msgResultado, string arquivoXMLPathOrigem, string quadroRecibo, string quadroFatura, string quadroISSQN, string separadorItem)
        {
            if (quadroRecibo.ToUpper() != "S" && quadroRecibo.ToUpper() != "I")
            {
                msgResultado = "NFeGeraDANFe: parâmetro sQuadroRecibo não foi informado ou é inválido. Deve ser informado 'S' ou 'I'.";
                return true;
            }
            if (quadroFatura.ToUpper() != "S" && quadroFatura.ToUpper() != "N")
            {
                msgResultado = "NFeGeraDANFe: parâmetro sQuadroFatura não foi informado ou é inválido. Deve ser informado 'S' ou 'N'.";
                return true;
            }
            if (quadroISSQN.ToUpper() != "S" && quadroISSQN.ToUpper() != "N")
            {
                msgResultado = "NFeGeraDANFe: parâmetro sQuadroISSQN não foi informado ou é inválido. Deve ser informado 'S' ou 'N'.";
                return true;
            }
            if (separadorItem.ToUpper() != "L" && separadorItem.ToUpper() != "T" && separadorItem.ToUpper() != "B" && separadorItem.ToUpper() != "C")
            {
                msgResultado = "NFeGeraDANFe: parâmetro sSeparadorItem não foi informado ou é inválido. Deve ser informado 'L', 'T', 'B' ou 'Z'.";
                return true;
            }
            if (string.IsNullOrEmpty(arquivoXMLPathOrigem) || !File.Exists(arquivoXMLPathOrigem))
            {
                msgResultado = "NFeGeraDANFe: Arquivo " + arquivoXMLPathOrigem + " não localizado!";
                return true;
            }


            return false;
        }

    }
}
