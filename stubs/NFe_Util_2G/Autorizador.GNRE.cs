// Stand-in for the GNRE portal (the national portal of the state tax guides) behind NFe_Util_2G:
// batch reception (TLote_GNRE -> TRetLote_GNRE), the result of a batch (TConsLote_GNRE ->
// TResultLote_GNRE) and a UF's configuration (TConsultaConfigUf -> TConfigUf), layout 2.00, with
// in-memory state for the life of the process. The UF configurations are ConfigGNRE.xml, shipped
// inside this assembly.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace NFe_Util_2G
{
    internal static partial class Autorizador
    {
        internal static readonly XNamespace Gnre = "http://www.gnre.pe.gov.br";

        // Codes of the portal's public layout: 100 batch received, 402 batch processed, 450 UF
        // configuration found; per guia (situacaoGuia) 0 processed, 1 invalidated by the portal.
        // Chosen here: 101 batch rejected (not well formed, no guia, a guia without UF, receita or
        // valor, versao differs from the header's), 405 receipt unknown in that environment,
        // 451 UF without configuration, 452 receita not configured for the UF.
        internal const int LoteRecebido = 100, LoteRejeitado = 101, LoteProcessado = 402, ReciboDesconhecido = 405,
            ConfigConsultada = 450, UfSemConfig = 451, ReceitaSemConfig = 452;

        private class LoteGNRE
        {
            internal string Ambiente;
            internal List<XElement> Guias;
        }

        private static readonly Dictionary<string, LoteGNRE> lotesGNRE = new Dictionary<string, LoteGNRE>();
        private static long ultimoReciboGNRE, ultimoControleGNRE;
        private static readonly Lazy<XElement> configGNRE = new Lazy<XElement>(() =>
        {
            using (var fluxo = typeof(Autorizador).Assembly.GetManifestResourceStream("NFe_Util_2G.ConfigGNRE.xml"))
                return XElement.Load(fluxo);
        });

        /// <summary>GnreLoteRecepcao: checks a TLote_GNRE, stores it and processes its guias at once.</summary>
        internal static XElement RecepcaoLoteGNRE(string lote, string versaoDados, int ambiente)
        {
            var ret = new XElement(Gnre + "TRetLote_GNRE", new XElement(Gnre + "ambiente", ambiente));
            string erro = ConfereLoteGNRE(lote, versaoDados, out List<XElement> guias);
            if (erro != null)
            {
                ret.Add(SituacaoGNRE("situacaoRecepcao", LoteRejeitado, "Lote rejeitado: " + erro));
                return ret;
            }
            lock (trava)
            {
                string recibo = DateTime.Now.ToString("yy") + (++ultimoReciboGNRE).ToString("D8");
                lotesGNRE[recibo] = new LoteGNRE { Ambiente = ambiente.ToString(), Guias = guias.Select(ProcessaGuiaGNRE).ToList() };
                ret.Add(SituacaoGNRE("situacaoRecepcao", LoteRecebido, "Lote recebido com sucesso"),
                    new XElement(Gnre + "recibo",
                        new XElement(Gnre + "numero", recibo),
                        new XElement(Gnre + "dataHoraRecibo", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")),
                        // in milliseconds; the stand-in processes a batch as it receives it
                        new XElement(Gnre + "tempoEstimadoProc", 0)));
            }
            return ret;
        }

        /// <summary>GnreResultadoLote: the result of the batch of a receipt, one guia per guia sent.</summary>
        internal static XElement ResultadoLoteGNRE(XElement consulta)
        {
            string ambiente = CampoGNRE(consulta, "ambiente"), recibo = CampoGNRE(consulta, "numeroRecibo");
            var ret = new XElement(Gnre + "TResultLote_GNRE", new XElement(Gnre + "ambiente", ambiente), new XElement(Gnre + "numeroRecibo", recibo));
            lock (trava)
            {
                if (!lotesGNRE.TryGetValue(recibo, out LoteGNRE lote) || lote.Ambiente != ambiente)
                    ret.Add(SituacaoGNRE("situacaoProcess", ReciboDesconhecido, "Recibo não localizado: " + recibo));
                else
                    ret.Add(SituacaoGNRE("situacaoProcess", LoteProcessado, "Lote processado"), new XElement(Gnre + "resultado", lote.Guias));
            }
            return ret;
        }

        /// <summary>GnreConfigUF: the configuration of a UF for a receita (every receita when none is given).</summary>
        internal static XElement ConfigUfGNRE(XElement consulta)
        {
            string uf = CampoGNRE(consulta, "uf"), receita = CampoGNRE(consulta, "receita");
            var ret = new XElement(Gnre + "TConfigUf", new XElement(Gnre + "ambiente", CampoGNRE(consulta, "ambiente")), new XElement(Gnre + "uf", uf));
            int codigo = ConfereConfigGNRE(uf, receita, out string descricao);
            ret.Add(SituacaoGNRE("situacaoConsulta", codigo, descricao));
            if (codigo == ConfigConsultada)
                ret.Add(new XElement(Gnre + "receitas", ReceitasGNRE(uf, receita).Select(r => new XElement(Gnre + "receita",
                    r.Attribute("codigo"), r.Attribute("descricao"),
                    r.Attributes().Where(a => a.Name.LocalName.StartsWith("exige")).Select(a => new XElement(Gnre + a.Name.LocalName, a.Value))))));
            return ret;
        }

        /// <summary>The text of the first element named nome (local name, any namespace) under xml.</summary>
        internal static string CampoGNRE(XElement xml, string nome)
        {
            return xml.Descendants().FirstOrDefault(e => e.Name.LocalName == nome)?.Value.Trim() ?? "";
        }

        private static string ConfereLoteGNRE(string lote, string versaoDados, out List<XElement> guias)
        {
            guias = new List<XElement>();
            XElement raiz;
            try
            {
                raiz = XElement.Parse(lote);
            }
            catch (XmlException ex)
            {
                return "XML mal formado (" + ex.Message + ").";
            }
            if (raiz.Name.LocalName != "TLote_GNRE")
                return "a mensagem não é um TLote_GNRE.";
            if ((string)raiz.Attribute("versao") != versaoDados)
                return "a versão do lote difere da versão informada (" + versaoDados + ").";
            guias = raiz.Elements().Where(e => e.Name.LocalName == "guias").Elements().Where(e => e.Name.LocalName == "TDadosGNRE").ToList();
            if (guias.Count == 0)
                return "o lote não contém guias.";
            for (int i = 0; i < guias.Count; i++)
                if (CampoGNRE(guias[i], "ufFavorecida") == "" || CampoGNRE(guias[i], "receita") == "" || ValorGuia(guias[i]) <= 0)
                    return "a guia " + (i + 1) + " não informa a UF favorecida, a receita e o valor.";
            return null;
        }

        // The value of a guia: valorGNRE, or else the value of its first item.
        private static decimal ValorGuia(XElement guia)
        {
            string valor = CampoGNRE(guia, "valorGNRE");
            if (valor == "")
                valor = CampoGNRE(guia, "valor");
            return decimal.TryParse(valor, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out decimal v) ? v : 0;
        }

        // A guia whose UF or receita the portal holds no configuration for is invalidated with the
        // reason; the others get a control number of the portal's own sequence.
        private static XElement ProcessaGuiaGNRE(XElement guia)
        {
            string uf = CampoGNRE(guia, "ufFavorecida"), receita = CampoGNRE(guia, "receita");
            int codigo = ConfereConfigGNRE(uf, receita, out string descricao);
            var resultado = new XElement(Gnre + "guia",
                new XElement(Gnre + "situacaoGuia", codigo == ConfigConsultada ? 0 : 1),
                new XElement(Gnre + "ufFavorecida", uf),
                new XElement(Gnre + "receita", receita),
                new XElement(Gnre + "valorGNRE", ValorGuia(guia).ToString("0.00", CultureInfo.InvariantCulture)));
            if (codigo == ConfigConsultada)
                resultado.Add(new XElement(Gnre + "numeroControle", (++ultimoControleGNRE).ToString("D16")));
            else
                resultado.Add(new XElement(Gnre + "motivosRejeicao", new XElement(Gnre + "motivo",
                    new XElement(Gnre + "codigo", codigo), new XElement(Gnre + "descricao", descricao))));
            return resultado;
        }

        private static int ConfereConfigGNRE(string uf, string receita, out string descricao)
        {
            if (!ReceitasGNRE(uf, "").Any())
            {
                descricao = "UF sem configuração no portal: " + uf;
                return UfSemConfig;
            }
            if (!ReceitasGNRE(uf, receita).Any())
            {
                descricao = "Receita " + receita + " não configurada para a UF " + uf;
                return ReceitaSemConfig;
            }
            descricao = "Consulta da configuração da UF realizada com sucesso";
            return ConfigConsultada;
        }

        private static IEnumerable<XElement> ReceitasGNRE(string uf, string receita)
        {
            return configGNRE.Value.Elements("uf").Where(u => (string)u.Attribute("sigla") == uf).Elements("receita")
                .Where(r => receita == "" || (string)r.Attribute("codigo") == receita);
        }

        private static XElement SituacaoGNRE(string nome, int codigo, string descricao)
        {
            return new XElement(Gnre + nome, new XElement(Gnre + "codigo", codigo), new XElement(Gnre + "descricao", descricao));
        }
    }
}
