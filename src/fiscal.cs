/*
 * Builds the XML fragments for the PIS, COFINS, ICMS and IPI groups of a single invoice item as
 * strings, working each tax out from the base and rate passed in and rounding every derived amount
 * to two decimals. Each builder loads its fragment into the shared xaux document to prove it is
 * well formed. It then adds the item's amounts to static running totals and records the item's own
 * amounts in per-item fields, most of which are zeroed at the start of a call. Any exception is
 * caught: the method stores a message in errom and returns an empty string, so callers must test
 * for "". All state is static and no method of this class sets the running totals back to zero, so
 * they keep growing across every call, while each per-item field holds only the most recent call
 * of its kind.
 */
using System;
using System.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace DaltaTro
{
    public static class fiscal
    {
        /// <summary>
        /// Scratch document shared by every builder. Each LoadXml replaces its whole content, and
        /// it is never read afterwards. Its only job is to make a malformed fragment throw inside
        /// the try, so the method returns "" instead of a broken string.
        /// </summary>
        private static XmlDocument xaux = new XmlDocument();
        /// <summary>
        /// Fields come in pairs. A field named vC… holds the amount from the latest call, and its
        /// partner (vPIS here) sums every call. vCPis is zeroed at the start of each PIS method, so
        /// after PISNT it stays 0.
        /// </summary>
        private static double vCPis = 0;
        private static double vPIS = 0;
        private static double vCCof = 0;
        private static double vCOFINS = 0;
        /// <summary>
        /// Own ICMS pairs: vCICMS with vICMS, and vBC for the base. The ST pairs are vCBCST with
        /// vBCST for the base and vCVST with vST for the tax. vFCP and vFCPST only grow and have no
        /// per-item partner.
        /// </summary>
        private static double vCICMS = 0;
        private static double vFCP = 0;
        private static double vBC = 0;
        private static double vICMS = 0;
        private static double vCBCST = 0;
        private static double vCVST = 0;
        private static double vBCST = 0;
        private static double vST = 0;
        private static double vFCPST = 0;
        /// <summary>
        /// Relief pair: vCDeson is zeroed by ICMS20, ICMS30, ICMS40 and ICMS70 and is set only when
        /// a vICMSDeson tag is written; vICMSDeson sums those amounts.
        /// </summary>
        private static double vCDeson = 0;
        private static double vICMSDeson = 0;
        /// <summary>
        /// Deferral fields written only by ICMS51. vDiferido sums the deferred ICMS, and vDifBase
        /// sums the base of every ICMS51 item, including items with nothing deferred.
        /// </summary>
        private static double vCDif = 0;
        private static double vDiferido = 0;
        private static double vDifBase = 0;
        /// <summary>
        /// Credit pair written by ICMS101 and ICMS201 from the pCredSN rate.
        /// </summary>
        private static double vCCre = 0;
        private static double vCredSN = 0;
        /// <summary>
        /// Public IPI totals. vIPI grows in CalcIPI only for the taxed IPITrib groups. vIPIDevol
        /// grows in IPIDevol by the argument exactly as given, without rounding.
        /// </summary>
        public static double vIPI = 0;
        public static double vIPIDevol = 0;
        /// <summary>
        /// Holds the message of the last failed builder, prefixed with the group name. A successful
        /// call leaves it as it was, so the empty return value, not this field, is the signal that
        /// a call failed.
        /// </summary>
        public static string errom = "";
        #region Conversões
        //**********************************conversoes************************************
        public static string DoubleSQL(double valor, int decimais)
        {
            try
            {
                // With decimais 2 the pattern is "0.00", so 3.456 becomes "3.46" and 5 becomes
                // "5.00". The invariant culture keeps a dot as the separator whatever culture the
                // machine uses, which is what the XML needs.
                string formato = "0." + new string('0', decimais);
                string valorConvertido = valor.ToString(formato, System.Globalization.CultureInfo.InvariantCulture);
                return valorConvertido;
            }
            catch (System.Exception)
            {
                // Reached when decimais is negative, because new string('0', n) throws for any n
                // below zero.
                return "0";
            }
        }
        //********************************************************************************
        #endregion
        #region Impostos
        //***********************************PIS*************************************
        public static string PISAliq(double valor, double aliquota, int cst)
        {
            // Ad valorem PIS: valor is the base and aliquota a percentage. Example: 1000 at 1.65
            // gives 16.5, which is written and totalled as 16.50. CST 1 is written as "01".
            double xvPis = 0; string xaux2; string xauxi;
            try
            {
                vCPis = 0;
                xvPis = valor * aliquota / 100;
                // Rounds to two decimals through a string. ToString and double.Parse both use the
                // current culture, so the text parses back. The rounded figure, not the raw
                // product, is what enters vPIS and vCPis.
                xaux2 = xvPis.ToString("0.00");
                xvPis = double.Parse(xaux2);

                xauxi = "<PIS><PISAliq><CST>" + cst.ToString("00") + "</CST>";
                xauxi = xauxi + "<vBC>" + DoubleSQL(valor, 2) + "</vBC>";
                xauxi = xauxi + "<pPIS>" + DoubleSQL(aliquota, 2) + "</pPIS>";
                xauxi = xauxi + "<vPIS>" + DoubleSQL(xvPis, 2) + "</vPIS>";
                xauxi = xauxi + "</PISAliq></PIS>";

                // The parse only checks the fragment. It runs before the totals change, so a
                // fragment that fails to load leaves vPIS as it was, although vCPis has already
                // been set to 0.
                xaux.LoadXml(xauxi);

                vPIS += xvPis;
                vCPis = xvPis;
                return xauxi;
            }
            catch (System.Exception x)
            {
                errom = "PIS Aliq.: " + x.Message;
                return "";
            }
        }
        public static string PISQuant(double valor, double aliquota, int cst)
        {
            // PIS by quantity: valor is a quantity and aliquota an amount per unit, so there is no
            // division by 100. For example, 250 units at 0.12 give 30.00. The quantity is written
            // with two decimals.
            double xvPis = 0; string xaux2; string xauxi;
            try
            {
                vCPis = 0;
                xvPis = valor * aliquota;
                xaux2 = xvPis.ToString("0.00");
                xvPis = double.Parse(xaux2);

                xauxi = "<PIS><PISQtde><CST>" + cst.ToString("00") + "</CST>";
                xauxi = xauxi + "<qBCProd>" + DoubleSQL(valor, 2) + "</qBCProd>";
                xauxi = xauxi + "<vAliqProd>" + DoubleSQL(aliquota, 2) + "</vAliqProd>";
                xauxi = xauxi + "<vPIS>" + DoubleSQL(xvPis, 2) + "</vPIS>";
                xauxi = xauxi + "</PISQtde></PIS>";

                xaux.LoadXml(xauxi);

                vPIS += xvPis;
                vCPis = xvPis;
                return xauxi;
            }
            catch (System.Exception x)
            {
                errom = "PIS Quant.: Item " + x.Message;
                return "";
            }
        }
        public static string PISNT(int cst)
        {
            string xauxi;
            try
            {
                vCPis = 0;
                // A non-taxed PIS group carries only the CST. vPIS is not changed, and vCPis stays
                // at the 0 set above.
                xauxi = "<PIS><PISNT><CST>" + cst.ToString("00") + "</CST>";
                xauxi = xauxi + "</PISNT></PIS>";

                xaux.LoadXml(xauxi);

                return xauxi;
            }
            catch (System.Exception x)
            {
                errom = "PIS NT: Item " + x.Message;
                return "";
            }
        }
        public static string PISOutros(double bcalculo, double valor, int cst)
        {
            // The tax is given, not computed. bcalculo appears only as vBC, pPIS is always written
            // as "0", and valor is written as vPIS through DoubleSQL.
            string xauxi = ""; double xvPis = 0;
            try
            {
                vCPis = 0;
                xvPis = double.Parse(valor.ToString("0.00"));
                xauxi = "<PIS><PISOutr><CST>" + cst.ToString("00") + "</CST>";
                xauxi = xauxi + "<vBC>" + DoubleSQL(bcalculo, 2) + "</vBC>";
                xauxi = xauxi + "<pPIS>" + "0" + "</pPIS>";
                xauxi = xauxi + "<vPIS>" + DoubleSQL(valor, 2) + "</vPIS>";
                xauxi = xauxi + "</PISOutr></PIS>";

                xaux.LoadXml(xauxi);

                // The given value, rounded as written, counts in the totals.
                vPIS += xvPis;
                vCPis = xvPis;
                return xauxi;
            }
            catch (System.Exception x)
            {
                // xauxi is appended so the message shows how far the fragment got. It is still ""
                // if the failure came before the first tag was built.
                errom = "PIS Aliq.: Item " + x.Message + " - " + xauxi;
                return "";
            }
        }
        //***********************************COFINS*************************************
        public static string COFINSAliq(double valor, double aliquota, int cst)
        {
            // Same steps as PISAliq, feeding vCOFINS and vCCof instead. Example: base 1000 at 7.6
            // gives 76.00, written with the rate as 7.60.
            double xvCof = 0; string xaux2; string xauxi;
            try
            {
                vCCof = 0;
                xvCof = valor * aliquota / 100;
                xaux2 = xvCof.ToString("0.00");
                xvCof = double.Parse(xaux2);

                xauxi = "<COFINS><COFINSAliq><CST>" + cst.ToString("00") + "</CST>";
                xauxi = xauxi + "<vBC>" + DoubleSQL(valor, 2) + "</vBC>";
                xauxi = xauxi + "<pCOFINS>" + DoubleSQL(aliquota, 2) + "</pCOFINS>";
                xauxi = xauxi + "<vCOFINS>" + DoubleSQL(xvCof, 2) + "</vCOFINS>";
                xauxi = xauxi + "</COFINSAliq></COFINS>";

                xaux.LoadXml(xauxi);

                vCOFINS += xvCof;
                vCCof = xvCof;
                return xauxi;
            }
            catch (System.Exception x)
            {
                errom = "COFINS Aliq.: Item " + x.Message;
                return "";
            }
        }
        public static string COFINSQuant(double valor, double aliquota, int cst)
        {
            // COFINS by quantity: a quantity times an amount per unit, with no division by 100.
            // For example, 250 units at 0.57 give 142.50.
            double xvCof = 0; string xaux2; string xauxi;
            try
            {
                vCCof = 0;
                xvCof = valor * aliquota;
                xaux2 = xvCof.ToString("0.00");
                xvCof = double.Parse(xaux2);

                xauxi = "<COFINS><COFINSQtde><CST>" + cst.ToString("00") + "</CST>";
                xauxi = xauxi + "<qBCProd>" + DoubleSQL(valor, 2) + "</qBCProd>";
                xauxi = xauxi + "<vAliqProd>" + DoubleSQL(aliquota, 2) + "</vAliqProd>";
                xauxi = xauxi + "<vCOFINS>" + DoubleSQL(xvCof, 2) + "</vCOFINS>";
                xauxi = xauxi + "</COFINSQtde></COFINS>";

                xaux.LoadXml(xauxi);

                vCOFINS += xvCof;
                vCCof = xvCof;
                return xauxi;
            }
            catch (System.Exception x)
            {
                errom = "COFINS Quant.: Item " + x.Message;
                return "";
            }
        }
        public static string COFINSNT(int cst)
        {
            // Non-taxed COFINS writes only the CST, leaves vCOFINS alone and keeps vCCof at 0.
            string xauxi;
            try
            {
                vCCof = 0;
                xauxi = "<COFINS><COFINSNT><CST>" + cst.ToString("00") + "</CST>";
                xauxi = xauxi + "</COFINSNT></COFINS>";

                xaux.LoadXml(xauxi);

                return xauxi;
            }
            catch (System.Exception x)
            {
                errom = "COFINS NT: Item " + x.Message;
                return "";
            }
        }
        public static string COFINSOutros(double bcalculo, double valor, int cst)
        {
            // As in PISOutros, the COFINS amount is supplied. pCOFINS is fixed at "0", and
            // bcalculo is only echoed as vBC.
            string xauxi = ""; double xvCof = 0;
            try
            {
                vCCof = 0;
                xvCof = double.Parse(valor.ToString("0.00"));
                xauxi = "<COFINS><COFINSOutr><CST>" + cst.ToString("00") + "</CST>";
                xauxi = xauxi + "<vBC>" + DoubleSQL(bcalculo, 2) + "</vBC>";
                xauxi = xauxi + "<pCOFINS>" + "0" + "</pCOFINS>";
                xauxi = xauxi + "<vCOFINS>" + DoubleSQL(valor, 2) + "</vCOFINS>";
                xauxi = xauxi + "</COFINSOutr></COFINS>";

                xaux.LoadXml(xauxi);

                // The given value, rounded as written, counts in the totals.
                vCOFINS += xvCof;
                vCCof = xvCof;
                return xauxi;
            }
            catch (System.Exception x)
            {
                errom = "COFINS Aliq.: Item " + x.Message + " - " + xauxi;
                return "";
            }
        }
        //********************************************************************************
        //***********************************ICMS*************************************
        public static string ICMS00(double valor, double aliquota, double fcp = 0)
        {
            // CST 00 on the full base, with origin 0 and modBC 3 fixed. Example: valor 1000 at 18
            // gives vICMS 180.00, and vBC grows by the valor as passed.
            string xmlIcms;
            double xicms = 0; double xFCP = 0;
            try
            {
                vCICMS = 0;
                xicms = valor * aliquota / 100;
                xmlIcms = xicms.ToString("0.00");
                xicms = double.Parse(xmlIcms);

                xmlIcms = "<ICMS><ICMS00><orig>0</orig><CST>00</CST><modBC>3</modBC>";
                xmlIcms = xmlIcms + "<vBC>" + DoubleSQL(valor, 2) + "</vBC>";
                xmlIcms = xmlIcms + "<pICMS>" + DoubleSQL(aliquota, 2) + "</pICMS>";
                xmlIcms = xmlIcms + "<vICMS>" + DoubleSQL(xicms, 2) + "</vICMS>";

                // FCP tags appear only for a positive fcp, computed on the full base. With fcp 2
                // the example adds pFCP 2.00 and vFCP 20.00. An fcp of 0 or below adds nothing to
                // vFCP.
                if (fcp > 0)
                {
                    xFCP = valor * fcp / 100;
                    xFCP = double.Parse(xFCP.ToString("0.00"));
                    xmlIcms = xmlIcms + "<pFCP>" + DoubleSQL(fcp, 2) + "</pFCP>";
                    xmlIcms = xmlIcms + "<vFCP>" + DoubleSQL(xFCP, 2) + "</vFCP>";
                    vFCP += xFCP;
                }
                xmlIcms = xmlIcms + "</ICMS00></ICMS>";
                xaux.LoadXml(xmlIcms);
                vBC += valor;
                vICMS += xicms;
                vCICMS = xicms;
                return xmlIcms;
            }
            catch (System.Exception x)
            {
                errom = "ICMS 00: Item " + x.Message;
                return "";
            }

        }
        /// <summary>
        /// ICMS with tax substitution. The "reducao" and "streducao" arguments are the percentage
        /// of the base that is kept, not the percentage removed. That is why the XML writes 100
        /// minus them as pRedBC and pRedBCST, or 0 when there is no reduction.
        /// </summary>
        public static string ICMS10(double valor, double aliquota, double reducao, double stmva, double streducao, double staliquota, double fcp = 0, double fcpst = 0)
        {
            string xmlIcms;
            double xicms = 0; double bicms = 0;
            double xBaseST = 0; double xICMSST = 0; double xFCP = 0; double xFCPST = 0;
            try
            {
                vCICMS = 0;
                vCBCST = 0;
                vCVST = 0;
                // Own base: reducao 80 keeps 80 percent, so valor 1000 gives bicms 800.00 and, at
                // rate 18, vICMS 144.00. A reducao of 0 or below uses valor unchanged.
                if (reducao > 0)
                {
                    bicms = valor * reducao / 100;
                    bicms = double.Parse(bicms.ToString("0.00"));
                }
                else
                {
                    bicms = valor;
                }
                xicms = bicms * aliquota / 100;
                xmlIcms = xicms.ToString("0.00");
                xicms = double.Parse(xmlIcms);
                // The ST base adds the MVA margin to the full valor, not to the reduced bicms.
                // stmva 40 turns 1000 into 400.00 + 1000 = 1400.
                xBaseST = valor * stmva / 100;
                xBaseST = double.Parse(xBaseST.ToString("0.00"));
                xBaseST = valor + xBaseST;
                if (streducao > 0)
                {
                    // xICMSST briefly holds the reduced ST base, which then replaces xBaseST.
                    // streducao 80 turns 1400 into 1120.00 before the ST rate is applied.
                    xICMSST = xBaseST * streducao / 100;
                    xICMSST = double.Parse(xICMSST.ToString("0.00"));
                    xBaseST = xICMSST;
                }
                // ST due is the ST tax less the own ICMS. Without ST reduction, 1400 at 18 is
                // 252.00, and minus 144.00 that leaves 108.00. The difference is not rounded
                // again; DoubleSQL rounds it when it is written.
                xICMSST = xBaseST * staliquota / 100;
                xICMSST = double.Parse(xICMSST.ToString("0.00"));
                xICMSST = xICMSST - xicms;

                xmlIcms = "<ICMS><ICMS10><orig>0</orig><CST>10</CST><modBC>3</modBC>";
                xmlIcms = xmlIcms + "<vBC>" + DoubleSQL(bicms, 2) + "</vBC>";
                xmlIcms = xmlIcms + "<pICMS>" + DoubleSQL(aliquota, 2) + "</pICMS>";
                xmlIcms = xmlIcms + "<vICMS>" + DoubleSQL(xicms, 2) + "</vICMS>";
                if (fcp > 0)
                {
                    xFCP = bicms * fcp / 100;
                    xFCP = double.Parse(xFCP.ToString("0.00"));
                    xmlIcms = xmlIcms + "<vBCFCP>" + DoubleSQL(bicms, 2) + "</vBCFCP>";
                    xmlIcms = xmlIcms + "<pFCP>" + DoubleSQL(fcp, 2) + "</pFCP>";
                    xmlIcms = xmlIcms + "<vFCP>" + DoubleSQL(xFCP, 2) + "</vFCP>";
                    vFCP += xFCP;
                }
                xmlIcms = xmlIcms + "<modBCST>4</modBCST><pMVAST>" + DoubleSQL(stmva, 2) + "</pMVAST>";
                xmlIcms = xmlIcms + "<pRedBCST>" + DoubleSQL(streducao > 0 ? 100 - streducao : 0, 2) + "</pRedBCST>";
                xmlIcms = xmlIcms + "<vBCST>" + DoubleSQL(xBaseST, 2) + "</vBCST>";
                xmlIcms = xmlIcms + "<pICMSST>" + DoubleSQL(staliquota, 2) + "</pICMSST>";
                xmlIcms = xmlIcms + "<vICMSST>" + DoubleSQL(xICMSST, 2) + "</vICMSST>";
                if (fcpst > 0)
                {
                    // FCP-ST is taken on the ST base and then reduced by the own FCP computed
                    // above, which is 0 when fcp is 0 or below.
                    xFCPST = xBaseST * fcpst / 100;
                    xFCPST = double.Parse(xFCPST.ToString("0.00"));
                    xFCPST = xFCPST - xFCP;
                    xmlIcms = xmlIcms + "<vBCFCPST>" + DoubleSQL(xBaseST, 2) + "</vBCFCPST>";
                    xmlIcms = xmlIcms + "<pFCPST>" + DoubleSQL(fcpst, 2) + "</pFCPST>";
                    xmlIcms = xmlIcms + "<vFCPST>" + DoubleSQL(xFCPST, 2) + "</vFCPST>";
                    vFCPST += xFCPST;
                }
                xmlIcms = xmlIcms + "</ICMS10></ICMS>";

                xaux.LoadXml(xmlIcms);
                // Totals and per-item fields are set only after LoadXml succeeds. vFCP and vFCPST
                // have already been added inside their branches by then.
                vBC += bicms;
                vICMS += xicms;
                vBCST += xBaseST;
                vST += xICMSST;
                vCICMS = xicms;
                vCBCST = xBaseST;
                vCVST = xICMSST;
                return xmlIcms;
            }
            catch (System.Exception x)
            {
                errom = "ICMS 10: Item " + x.Message;
                return "";
            }
        }
        public static string ICMS20(double valor, double aliquota, double reducao, double fcp = 0, int motdeson = 0)
        {
            string xmlIcms;
            // CST 20: reduced base with an optional relief. xvalor first holds the ICMS on the
            // full valor and later the relief amount.
            double xicms = 0; double bicms = 0; double xFCP = 0; double xvalor = 0;
            try
            {
                vCICMS = 0;
                vCDeson = 0;
                xvalor = valor * aliquota / 100;
                xvalor = double.Parse(xvalor.ToString("0.00"));
                if (reducao > 0)
                {
                    bicms = valor * reducao / 100;
                    bicms = double.Parse(bicms.ToString("0.00"));
                }
                else
                {
                    bicms = valor;
                }
                xicms = bicms * aliquota / 100;
                xmlIcms = xicms.ToString("0.00");
                xicms = double.Parse(xmlIcms);

                xmlIcms = "<ICMS><ICMS20><orig>0</orig><CST>20</CST><modBC>3</modBC>";
                // pRedBC is the share removed, so reducao 80 is written as 20.00, and no reduction
                // is written as 0.00.
                xmlIcms = xmlIcms + "<pRedBC>" + DoubleSQL(reducao > 0 ? 100 - reducao : 0, 2) + "</pRedBC>";
                xmlIcms = xmlIcms + "<vBC>" + DoubleSQL(bicms, 2) + "</vBC>";
                xmlIcms = xmlIcms + "<pICMS>" + DoubleSQL(aliquota, 2) + "</pICMS>";
                xmlIcms = xmlIcms + "<vICMS>" + DoubleSQL(xicms, 2) + "</vICMS>";
                if (fcp > 0)
                {
                    // FCP uses the reduced ICMS base, as in the other methods.
                    xFCP = bicms * fcp / 100;
                    xFCP = double.Parse(xFCP.ToString("0.00"));
                    xmlIcms = xmlIcms + "<pFCP>" + DoubleSQL(fcp, 2) + "</pFCP>";
                    xmlIcms = xmlIcms + "<vFCP>" + DoubleSQL(xFCP, 2) + "</vFCP>";
                    vFCP += xFCP;
                }
                // Relief is the full-base ICMS less the reduced-base ICMS. For valor 1000 at 18
                // with reducao 80, that is 180.00 − 144.00 = 36.00. With reducao 0 both are equal
                // and the relief is 0.
                xvalor = xvalor - xicms;

                if (xvalor <= 0)
                {
                    xvalor = 0;
                }
                // Relief tags appear, and vICMSDeson grows, only when the relief is positive and
                // the reason code motdeson is non-zero. Otherwise vCDeson stays 0.
                if (xvalor > 0 && motdeson != 0)
                {
                    xmlIcms = xmlIcms + "<vICMSDeson>" + DoubleSQL(xvalor, 2) + "</vICMSDeson>";
                    xmlIcms = xmlIcms + "<motDesICMS>" + motdeson.ToString("0") + "</motDesICMS>";
                    vICMSDeson += xvalor;
                    vCDeson = xvalor;
                }
                xmlIcms = xmlIcms + "</ICMS20></ICMS>";
                xaux.LoadXml(xmlIcms);
                vBC += bicms;
                vICMS += xicms;
                vCICMS = xicms;
                return xmlIcms;
            }
            catch (System.Exception x)
            {
                errom = "ICMS 20: Item " + x.Message;
                return "";
            }

        }
        public static string ICMS30(double valor, double stmva, double streducao, double staliquota, double fcpst = 0, int motdeson = 0)
        {
            // CST 30 is ST only, with no own ICMS. vBC, vICMS and vFCP are never touched, and
            // vCICMS is 0 at both start and end.
            string xmlIcms;
            double xBaseST = 0; double xICMSST = 0; double xFCPST = 0; double sticms = 0;
            try
            {
                vCICMS = 0;
                vCBCST = 0;
                vCVST = 0;
                vCDeson = 0;
                xBaseST = valor * stmva / 100;
                xBaseST = double.Parse(xBaseST.ToString("0.00"));
                xBaseST = valor + xBaseST;
                // sticms is the ST tax on the unreduced ST base and is kept for the relief. For
                // example, 1000 with stmva 40 at 18 gives 1400 and 252.00.
                sticms = xBaseST * staliquota / 100;
                sticms = double.Parse(sticms.ToString("0.00"));
                if (streducao > 0)
                {
                    xICMSST = xBaseST * streducao / 100;
                    xICMSST = double.Parse(xICMSST.ToString("0.00"));
                    xBaseST = xICMSST;
                }
                // Unlike ICMS10, no own ICMS is subtracted, so vICMSST is the full ST tax on the
                // possibly reduced base. With streducao 80, the base is 1120.00 and the tax
                // 201.60.
                xICMSST = xBaseST * staliquota / 100;
                xICMSST = double.Parse(xICMSST.ToString("0.00"));

                xmlIcms = "<ICMS><ICMS30><orig>0</orig><CST>30</CST><modBCST>4</modBCST>";
                xmlIcms = xmlIcms + "<pMVAST>" + DoubleSQL(stmva, 2) + "</pMVAST>";
                xmlIcms = xmlIcms + "<pRedBCST>" + DoubleSQL(streducao > 0 ? 100 - streducao : 0, 2) + "</pRedBCST>";
                xmlIcms = xmlIcms + "<vBCST>" + DoubleSQL(xBaseST, 2) + "</vBCST>";
                xmlIcms = xmlIcms + "<pICMSST>" + DoubleSQL(staliquota, 2) + "</pICMSST>";
                xmlIcms = xmlIcms + "<vICMSST>" + DoubleSQL(xICMSST, 2) + "</vICMSST>";
                if (fcpst > 0)
                {
                    // This group has no own FCP, so FCP-ST is written as computed, with nothing
                    // subtracted.
                    xFCPST = xBaseST * fcpst / 100;
                    xFCPST = double.Parse(xFCPST.ToString("0.00"));
                    xmlIcms = xmlIcms + "<vBCFCPST>" + DoubleSQL(xBaseST, 2) + "</vBCFCPST>";
                    xmlIcms = xmlIcms + "<pFCPST>" + DoubleSQL(fcpst, 2) + "</pFCPST>";
                    xmlIcms = xmlIcms + "<vFCPST>" + DoubleSQL(xFCPST, 2) + "</vFCPST>";
                    vFCPST += xFCPST;
                }
                // Relief is the ST tax lost to the base reduction: 252.00 − 201.60 = 50.40 in the
                // example. Without streducao it is 0 and no relief tag is written.
                sticms = sticms - xICMSST;
                if (sticms <= 0)
                {
                    sticms = 0;
                }
                if (sticms > 0 && motdeson != 0)
                {
                    xmlIcms = xmlIcms + "<vICMSDeson>" + DoubleSQL(sticms, 2) + "</vICMSDeson>";
                    xmlIcms = xmlIcms + "<motDesICMS>" + motdeson.ToString("0") + "</motDesICMS>";
                    vICMSDeson += sticms;
                    vCDeson = sticms;
                }
                xmlIcms = xmlIcms + "</ICMS30></ICMS>";
                xaux.LoadXml(xmlIcms);
                vBCST += xBaseST;
                vST += xICMSST;
                vCICMS = 0;
                vCBCST = xBaseST;
                vCVST = xICMSST;
                return xmlIcms;
            }
            catch (System.Exception x)
            {
                errom = "ICMS 30: Item " + x.Message;
                return "";
            }
        }
        public static string ICMS40(int cst, double valor = 0, double aliquota = 0, int motdeson = 0)
        {
            string xmlIcms;
            // Takes any CST in cst, written with two digits. Relief is computed only for a
            // non-zero motdeson; for example, valor 500 at 12 gives 60.00. With the defaults, only
            // orig and CST are written. Apart from vICMSDeson, no running total changes.
            double xvalor = 0;
            try
            {
                if (motdeson != 0)
                {
                    xvalor = valor * aliquota / 100;
                    xvalor = double.Parse(xvalor.ToString("0.00"));
                }
                vCICMS = 0;
                vCDeson = 0;
                xmlIcms = "<ICMS><ICMS40><orig>0</orig><CST>" + cst.ToString("00") + "</CST>";
                if (xvalor > 0 && motdeson != 0)
                {
                    xmlIcms = xmlIcms + "<vICMSDeson>" + DoubleSQL(xvalor, 2) + "</vICMSDeson>";
                    xmlIcms = xmlIcms + "<motDesICMS>" + motdeson.ToString("0") + "</motDesICMS>";
                    vICMSDeson += xvalor;
                    vCDeson = xvalor;
                }
                xmlIcms = xmlIcms + "</ICMS40></ICMS>";
                xaux.LoadXml(xmlIcms);
                return xmlIcms;
            }
            catch (System.Exception x)
            {
                errom = "ICMS 40: Item " + x.Message;
                return "";
            }
        }
        /// <summary>
        /// ICMS with deferral. Here "staliquota" is the deferred percentage, not an ST rate.
        /// "reducao" is the kept share, as in the other methods, so pRedBC is 100 minus it.
        /// </summary>
        public static string ICMS51(double valor, double aliquota, double reducao, double staliquota, double fcp = 0)
        {
            string xmlIcms;
            // icmso is the ICMS of the operation, staux the deferred part, and xicms what remains
            // due after deferral.
            double xicms = 0; double bicms = 0; double icmso = 0; double staux = 0; double xFCP = 0;
            try
            {
                vCICMS = 0;
                vCDif = 0;
                if (reducao > 0)
                {
                    bicms = valor * reducao / 100;
                    bicms = double.Parse(bicms.ToString("0.00"));
                }
                else
                {
                    bicms = valor;
                }
                // With reducao 0, valor 1000 at 18 gives icmso 180.00. With reducao 80, the base
                // is 800.00 and icmso 144.00.
                icmso = bicms * aliquota / 100;
                xmlIcms = icmso.ToString("0.00");
                icmso = double.Parse(xmlIcms);
                // A full deferral takes icmso as it is, so xicms is exactly 0 and the item stays
                // out of vBC and vICMS below. With pDif 33.33, 180.00 gives 59.994, so 59.99 is
                // deferred and 120.01 is due.
                if (staliquota == 100)
                {
                    staux = icmso;
                }
                else
                {
                    staux = icmso * staliquota / 100;
                    staux = double.Parse(staux.ToString("0.00"));
                }

                xicms = icmso - staux;

                xmlIcms = "<ICMS><ICMS51><orig>0</orig><CST>51</CST><modBC>3</modBC>";
                xmlIcms = xmlIcms + "<pRedBC>" + DoubleSQL(reducao > 0 ? 100 - reducao : 0, 2) + "</pRedBC>";
                xmlIcms = xmlIcms + "<vBC>" + DoubleSQL(bicms, 2) + "</vBC>";
                xmlIcms = xmlIcms + "<pICMS>" + DoubleSQL(aliquota, 2) + "</pICMS>";
                xmlIcms = xmlIcms + "<vICMSOp>" + DoubleSQL(icmso, 2) + "</vICMSOp>";
                xmlIcms = xmlIcms + "<pDif>" + DoubleSQL(staliquota, 2) + "</pDif>";
                xmlIcms = xmlIcms + "<vICMSDif>" + DoubleSQL(staux, 2) + "</vICMSDif>";
                xmlIcms = xmlIcms + "<vICMS>" + DoubleSQL(xicms, 2) + "</vICMS>";
                if (fcp > 0)
                {
                    xFCP = bicms * fcp / 100;
                    xFCP = double.Parse(xFCP.ToString("0.00"));
                    xmlIcms = xmlIcms + "<vBCFCP>" + DoubleSQL(bicms, 2) + "</vBCFCP>";
                    xmlIcms = xmlIcms + "<pFCP>" + DoubleSQL(fcp, 2) + "</pFCP>";
                    xmlIcms = xmlIcms + "<vFCP>" + DoubleSQL(xFCP, 2) + "</vFCP>";
                    vFCP += xFCP;
                }
                xmlIcms = xmlIcms + "</ICMS51></ICMS>";
                xaux.LoadXml(xmlIcms);
                // Deferral totals grow for every item, including full deferrals. The own ICMS
                // totals and vCICMS change only when a positive amount remains due; otherwise
                // vCICMS stays 0.
                vDiferido += staux;
                vDifBase += bicms;
                vCDif = staux;
                if (xicms > 0)
                {
                    vBC += bicms;
                    vICMS += xicms;
                    vCICMS = xicms;
                }
                return xmlIcms;
            }
            catch (System.Exception x)
            {
                errom = "ICMS 51: Item " + x.Message;
                return "";
            }
        }
        public static string ICMS60(double valor, double aliquota, double retido, string cfop = "")
        {
            // CST 60, with ST already retained. Nothing is computed: the given base, rate and
            // retained amount are written, and no total or per-item field is changed.
            string xmlIcms;
            try
            {
                // An empty cfop, and any cfop outside the 56 and 66 prefixes, produce the same
                // ICMS60 group. Only those two prefixes switch to the ICMSST group, which has no
                // pST and writes zero destination values.
                if (cfop == "")
                {
                    xmlIcms = "<ICMS><ICMS60><orig>0</orig><CST>60</CST>";
                    xmlIcms = xmlIcms + "<vBCSTRet>" + DoubleSQL(valor, 2) + "</vBCSTRet>";
                    xmlIcms = xmlIcms + "<pST>" + DoubleSQL(aliquota, 2) + "</pST>";
                    xmlIcms = xmlIcms + "<vICMSSTRet>" + DoubleSQL(retido, 2) + "</vICMSSTRet>";
                    xmlIcms = xmlIcms + "</ICMS60></ICMS>";
                }
                else if (cfop.Substring(0, 2) == "56" || cfop.Substring(0, 2) == "66")
                {
                    xmlIcms = "<ICMS><ICMSST><orig>0</orig><CST>60</CST>";
                    xmlIcms = xmlIcms + "<vBCSTRet>" + DoubleSQL(valor, 2) + "</vBCSTRet>";
                    xmlIcms = xmlIcms + "<vICMSSTRet>" + DoubleSQL(retido, 2) + "</vICMSSTRet>";
                    xmlIcms += "<vBCSTDest>0.00</vBCSTDest>";
                    xmlIcms += "<vICMSSTDest>0.00</vICMSSTDest>";
                    xmlIcms += "</ICMSST></ICMS>";
                }
                else
                {
                    xmlIcms = "<ICMS><ICMS60><orig>0</orig><CST>60</CST>";
                    xmlIcms = xmlIcms + "<vBCSTRet>" + DoubleSQL(valor, 2) + "</vBCSTRet>";
                    xmlIcms = xmlIcms + "<pST>" + DoubleSQL(aliquota, 2) + "</pST>";
                    xmlIcms = xmlIcms + "<vICMSSTRet>" + DoubleSQL(retido, 2) + "</vICMSSTRet>";
                    xmlIcms = xmlIcms + "</ICMS60></ICMS>";
                }
                xaux.LoadXml(xmlIcms);
                return xmlIcms;
            }
            catch (System.Exception x)
            {
                errom = "ICMS 60: Item " + x.Message;
                return "";
            }
        }
        public static string ICMS70(double valor, double aliquota, double reducao, double stmva, double streducao, double staliquota, double fcp = 0, double fcpst = 0, int motdeson = 0)
        {
            // CST 70: a reduced own base plus ST, combining the steps of ICMS10 with the relief of
            // ICMS30.
            string xmlIcms;
            double xicms = 0; double bicms = 0; double xBaseST = 0; double xFCP = 0;
            double xICMSST = 0; double xFCPST = 0; double sticms = 0;
            try
            {
                vCICMS = 0;
                vCBCST = 0;
                vCVST = 0;
                vCDeson = 0;
                if (reducao > 0)
                {
                    bicms = valor * reducao / 100;
                    bicms = double.Parse(bicms.ToString("0.00"));
                }
                else
                {
                    bicms = valor;
                }
                xicms = bicms * aliquota / 100;
                xmlIcms = xicms.ToString("0.00");
                xicms = double.Parse(xmlIcms);
                xBaseST = valor * stmva / 100;
                xBaseST = double.Parse(xBaseST.ToString("0.00"));
                xBaseST = valor + xBaseST;
                // sticms is taken before streducao changes xBaseST, so it is the ST tax on the
                // unreduced base. With valor 1000, stmva 40 and rate 18, it is 252.00.
                sticms = xBaseST * staliquota / 100;
                sticms = double.Parse(sticms.ToString("0.00"));
                if (streducao > 0)
                {
                    xICMSST = xBaseST * streducao / 100;
                    xICMSST = double.Parse(xICMSST.ToString("0.00"));
                    xBaseST = xICMSST;
                }
                xICMSST = xBaseST * staliquota / 100;
                xICMSST = double.Parse(xICMSST.ToString("0.00"));
                // With reducao 80 and streducao 80: own ICMS is 144.00, the ST base 1120.00, the
                // ST tax 201.60, and the ST due 201.60 − 144.00 = 57.60.
                xICMSST = xICMSST - xicms;

                xmlIcms = "<ICMS><ICMS70><orig>0</orig><CST>70</CST><modBC>3</modBC>";
                xmlIcms = xmlIcms + "<pRedBC>" + DoubleSQL(reducao > 0 ? 100 - reducao : 0, 2) + "</pRedBC>";
                xmlIcms = xmlIcms + "<vBC>" + DoubleSQL(bicms, 2) + "</vBC>";
                xmlIcms = xmlIcms + "<pICMS>" + DoubleSQL(aliquota, 2) + "</pICMS>";
                xmlIcms = xmlIcms + "<vICMS>" + DoubleSQL(xicms, 2) + "</vICMS>";
                if (fcp > 0)
                {
                    xFCP = bicms * fcp / 100;
                    xFCP = double.Parse(xFCP.ToString("0.00"));
                    xmlIcms = xmlIcms + "<vBCFCP>" + DoubleSQL(bicms, 2) + "</vBCFCP>";
                    xmlIcms = xmlIcms + "<pFCP>" + DoubleSQL(fcp, 2) + "</pFCP>";
                    xmlIcms = xmlIcms + "<vFCP>" + DoubleSQL(xFCP, 2) + "</vFCP>";
                    vFCP += xFCP;
                }
                xmlIcms = xmlIcms + "<modBCST>4</modBCST><pMVAST>" + DoubleSQL(stmva, 2) + "</pMVAST>";
                xmlIcms = xmlIcms + "<pRedBCST>" + DoubleSQL(streducao > 0 ? 100 - streducao : 0, 2) + "</pRedBCST>";
                xmlIcms = xmlIcms + "<vBCST>" + DoubleSQL(xBaseST, 2) + "</vBCST>";
                xmlIcms = xmlIcms + "<pICMSST>" + DoubleSQL(staliquota, 2) + "</pICMSST>";
                xmlIcms = xmlIcms + "<vICMSST>" + DoubleSQL(xICMSST, 2) + "</vICMSST>";
                if (fcpst > 0)
                {
                    xFCPST = xBaseST * fcpst / 100;
                    xFCPST = double.Parse(xFCPST.ToString("0.00"));
                    xFCPST = xFCPST - xFCP;
                    xmlIcms = xmlIcms + "<vBCFCPST>" + DoubleSQL(xBaseST, 2) + "</vBCFCPST>";
                    xmlIcms = xmlIcms + "<pFCPST>" + DoubleSQL(fcpst, 2) + "</pFCPST>";
                    xmlIcms = xmlIcms + "<vFCPST>" + DoubleSQL(xFCPST, 2) + "</vFCPST>";
                    vFCPST += xFCPST;
                }
                // The relief compares the full ST tax with the ST tax on the reduced base, so the
                // own ICMS subtracted from the ST due is added back.
                sticms = double.Parse((sticms - xICMSST - xicms).ToString("0.00"));
                // In that example the relief is 252.00 − 57.60 − 144.00 = 50.40. A zero or
                // negative result is clamped to 0, and the tags still need a non-zero motdeson.
                if (sticms <= 0)
                {
                    sticms = 0;
                }
                if (sticms > 0 && motdeson != 0)
                {
                    xmlIcms = xmlIcms + "<vICMSDeson>" + DoubleSQL(sticms, 2) + "</vICMSDeson>";
                    xmlIcms = xmlIcms + "<motDesICMS>" + motdeson.ToString("0") + "</motDesICMS>";
                    vICMSDeson += sticms;
                    vCDeson = sticms;
                }
                xmlIcms = xmlIcms + "</ICMS70></ICMS>";

                xaux.LoadXml(xmlIcms);
                vBC += bicms;
                vICMS += xicms;
                vBCST += xBaseST;
                vST += xICMSST;
                vCICMS = xicms;
                vCBCST = xBaseST;
                vCVST = xICMSST;
                return xmlIcms;
            }
            catch (System.Exception x)
            {
                errom = "ICMS 70: Item " + x.Message;
                return "";
            }
        }
        public static string ICMS90(double bicms, double picms, double vicms, double bst, double vst, double fcp = 0, double fcpst = 0)
        {
            // CST 90: the caller supplies base, rate and values, and only FCP and FCP-ST are
            // computed here. modBCST is fixed at 5 and pICMSST is always written as 0.00.
            string xmlIcms;
            double xFCP = 0; double xFCPST = 0;
            try
            {
                vCICMS = 0;
                vCBCST = 0;
                vCVST = 0;
                xmlIcms = "<ICMS><ICMS90><orig>0</orig><CST>90</CST>";
                xmlIcms = xmlIcms + "<modBC>3</modBC><vBC>" + DoubleSQL(bicms, 2) + "</vBC>";
                xmlIcms = xmlIcms + "<pICMS>" + DoubleSQL(picms, 2) + "</pICMS>";
                xmlIcms = xmlIcms + "<vICMS>" + DoubleSQL(vicms, 2) + "</vICMS>";
                // FCP needs both a positive rate and a positive base. For example, bicms 1000 with
                // fcp 2 gives 20.00, which is later subtracted from FCP-ST.
                if (fcp > 0 && bicms > 0)
                {
                    xFCP = bicms * fcp / 100;
                    xFCP = double.Parse(xFCP.ToString("0.00"));
                    xmlIcms = xmlIcms + "<vBCFCP>" + DoubleSQL(bicms, 2) + "</vBCFCP>";
                    xmlIcms = xmlIcms + "<pFCP>" + DoubleSQL(fcp, 2) + "</pFCP>";
                    xmlIcms = xmlIcms + "<vFCP>" + DoubleSQL(xFCP, 2) + "</vFCP>";
                    vFCP += xFCP;
                }
                // ST tags appear only for a positive vst. bst and vst still enter vBCST, vST and
                // the per-item fields below, whatever their values.
                if (vst > 0)
                {
                    xmlIcms = xmlIcms + "<modBCST>5</modBCST><vBCST>" + DoubleSQL(bst, 2) + "</vBCST>";
                    xmlIcms = xmlIcms + "<pICMSST>0.00</pICMSST><vICMSST>" + DoubleSQL(vst, 2) + "</vICMSST>";
                    if (fcpst > 0 && bst > 0)
                    {
                        xFCPST = bst * fcpst / 100;
                        xFCPST = double.Parse(xFCPST.ToString("0.00"));
                        xFCPST = xFCPST - xFCP;
                        xmlIcms = xmlIcms + "<vBCFCPST>" + DoubleSQL(bst, 2) + "</vBCFCPST>";
                        xmlIcms = xmlIcms + "<pFCPST>" + DoubleSQL(fcpst, 2) + "</pFCPST>";
                        xmlIcms = xmlIcms + "<vFCPST>" + DoubleSQL(xFCPST, 2) + "</vFCPST>";
                        vFCPST += xFCPST;
                    }
                }
                xmlIcms = xmlIcms + "</ICMS90></ICMS>";
                xaux.LoadXml(xmlIcms);
                vBC += bicms;
                vICMS += vicms;
                vBCST += bst;
                vST += vst;
                vCICMS = vicms;
                vCBCST = bst;
                vCVST = vst;
                return xmlIcms;
            }
            catch (System.Exception x)
            {
                errom = "ICMS 90: Item " + x.Message;
                return "";
            }

        }
        public static string ICMS101(double valor, double aliquota)
        {
            string xmlIcms;
            // CSOSN 101 computes only a credit: valor 1000 at 2.5 gives 25.00. No ICMS or ST total
            // changes.
            double xvCred = 0;
            try
            {
                vCCre = 0;
                xvCred = valor * aliquota / 100;
                xvCred = double.Parse(xvCred.ToString("0.00"));

                xmlIcms = "<ICMS><ICMSSN101><orig>0</orig><CSOSN>101</CSOSN>";
                xmlIcms = xmlIcms + "<pCredSN>" + DoubleSQL(aliquota, 2) + "</pCredSN>";
                xmlIcms = xmlIcms + "<vCredICMSSN>" + DoubleSQL(xvCred, 2) + "</vCredICMSSN>";
                xmlIcms = xmlIcms + "</ICMSSN101></ICMS>";

                xaux.LoadXml(xmlIcms);
                vCredSN += xvCred;
                vCCre = xvCred;
                return xmlIcms;
            }
            catch (System.Exception x)
            {
                errom = "ICMS 101: Item " + x.Message;
                return "";
            }
        }
        public static string ICMS102(int cst)
        {
            string xmlIcms;
            try
            {
                // The tag is always ICMSSN102, while the CSOSN comes from cst padded to three
                // digits, so 2 becomes "002" and 400 stays "400". No field changes.
                xmlIcms = "<ICMS><ICMSSN102><orig>0</orig><CSOSN>" + cst.ToString("000") + "</CSOSN></ICMSSN102></ICMS>";

                xaux.LoadXml(xmlIcms);
                return xmlIcms;
            }
            catch (System.Exception x)
            {
                errom = "ICMS 102: Item " + x.Message;
                return "";
            }
        }
        public static string ICMS201(double valor, double aliquota, double stmva, double staliquota, double streducao, double reducao)
        {
            string xmlIcms;
            // CSOSN 201 with ST. staliquota comes before streducao here, unlike ICMS10. aliquota
            // is used twice: as the rate of the own ICMS subtracted from the ST, and as the credit
            // rate pCredSN.
            double xBaseST = 0; double xICMSST = 0; double xvalor = 0; double xval = 0;
            try
            {
                vCBCST = 0;
                vCVST = 0;
                vCCre = 0;
                // xBaseST first holds the own base, reduced by reducao, only to derive xvalor. The
                // MVA step then replaces it.
                if (reducao > 0)
                {
                    xBaseST = valor * reducao / 100;
                    xBaseST = double.Parse(xBaseST.ToString("0.00"));
                }
                else
                {
                    xBaseST = double.Parse(valor.ToString("0.00"));
                }
                if (aliquota > 0)
                {
                    xvalor = xBaseST * aliquota / 100;
                    xvalor = double.Parse(xvalor.ToString("0.00"));
                }
                else
                {
                    xvalor = 0;
                }

                xBaseST = valor * stmva / 100;
                xBaseST = double.Parse(xBaseST.ToString("0.00"));
                xBaseST = valor + xBaseST;
                if (streducao > 0)
                {
                    xBaseST = xBaseST * streducao / 100;
                    xBaseST = double.Parse(xBaseST.ToString("0.00"));
                }
                // Here the own ICMS is subtracted before rounding. Example: valor 1000, aliquota
                // 2.5, stmva 40, staliquota 18 gives 1400 × 18% = 252 less 25.00, so 227.00.
                xICMSST = xBaseST * staliquota / 100;
                xICMSST = xICMSST - xvalor;
                xICMSST = double.Parse(xICMSST.ToString("0.00"));
                // The credit uses the full valor even when reducao shrinks the own base, so it can
                // differ from xvalor. In the example both are 25.00.
                xval = valor * aliquota / 100;
                xval = double.Parse(xval.ToString("0.00"));

                xmlIcms = "<ICMS><ICMSSN201><orig>0</orig><CSOSN>201</CSOSN><modBCST>4</modBCST>";
                xmlIcms = xmlIcms + "<pMVAST>" + DoubleSQL(stmva, 2) + "</pMVAST>";
                xmlIcms = xmlIcms + "<pRedBCST>" + DoubleSQL(streducao > 0 ? 100 - streducao : 0, 2) + "</pRedBCST>";
                xmlIcms = xmlIcms + "<vBCST>" + DoubleSQL(xBaseST, 2) + "</vBCST>";
                xmlIcms = xmlIcms + "<pICMSST>" + DoubleSQL(staliquota, 2) + "</pICMSST>";
                xmlIcms = xmlIcms + "<vICMSST>" + DoubleSQL(xICMSST, 2) + "</vICMSST>";
                xmlIcms = xmlIcms + "<pCredSN>" + DoubleSQL(aliquota, 2) + "</pCredSN>";
                xmlIcms = xmlIcms + "<vCredICMSSN>" + DoubleSQL(xval, 2) + "</vCredICMSSN>";
                xmlIcms = xmlIcms + "</ICMSSN201></ICMS>";

                xaux.LoadXml(xmlIcms);
                vBCST += xBaseST;
                vST += xICMSST;
                vCBCST = xBaseST;
                vCVST = xICMSST;
                vCredSN += xval;
                vCCre = xval;
                return xmlIcms;
            }
            catch (System.Exception x)
            {
                errom = "ICMS 201: Item " + x.Message;
                return "";
            }
        }
        public static string ICMS202(int cst, double valor, double stmva, double staliquota, double streducao)
        {
            string xmlIcms;
            // xvalor stays 0 in this method, so the ST due is the full ST tax. For example, 1000
            // with stmva 40 at 18 gives 252.00.
            double xBaseST = 0; double xICMSST = 0; double xvalor = 0; double stred = 0;

            try
            {
                vCICMS = 0;
                vCBCST = 0;
                vCVST = 0;
                xBaseST = valor * stmva / 100;
                xBaseST = double.Parse(xBaseST.ToString("0.00"));
                xBaseST = valor + xBaseST;
                if (streducao > 0)
                {
                    xBaseST = xBaseST * streducao / 100;
                    xBaseST = double.Parse(xBaseST.ToString("0.00"));
                }
                xICMSST = xBaseST * staliquota / 100;
                xICMSST = xICMSST - xvalor;
                xICMSST = double.Parse(xICMSST.ToString("0.00"));
                stred = streducao;
                // When there is no reduction, pRedBCST is written as 0, as in the other methods.
                if (streducao > 0)
                {
                    stred = 100 - streducao;
                }

                // The CSOSN is cst.ToString() without padding, unlike ICMS102. The ST fields come
                // from the same steps as ICMS201, without the own-ICMS deduction and without a
                // credit.
                xmlIcms = "<ICMS><ICMSSN202><orig>0</orig><CSOSN>" + cst.ToString() + "</CSOSN><modBCST>4</modBCST>";
                xmlIcms = xmlIcms + "<pMVAST>" + DoubleSQL(stmva, 2) + "</pMVAST><pRedBCST>" + DoubleSQL(stred, 2) + "</pRedBCST><vBCST>";
                xmlIcms = xmlIcms + DoubleSQL(xBaseST, 2) + "</vBCST><pICMSST>" + DoubleSQL(staliquota, 2) + "</pICMSST><vICMSST>";
                xmlIcms = xmlIcms + DoubleSQL(xICMSST, 2) + "</vICMSST></ICMSSN202></ICMS>";

                xaux.LoadXml(xmlIcms);
                vBCST += xBaseST;
                vST += xICMSST;
                vCBCST = xBaseST;
                vCVST = xICMSST;
                return xmlIcms;
            }
            catch (System.Exception x)
            {
                errom = "ICMS 202: Item " + x.Message;
                return "";
            }

        }
        public static string ICMS500(double valor, double aliquota, double retido)
        {
            string xmlIcms;
            try
            {
                // A fixed group with every retained amount at zero; vBCSTRet is written as "0"
                // rather than "0.00". No total or per-item field changes.
                xmlIcms = "<ICMS><ICMSSN500><orig>0</orig><CSOSN>500</CSOSN>";
                xmlIcms += "<vBCSTRet>0</vBCSTRet>";
                xmlIcms += "<pST>0.00</pST>";
                xmlIcms += "<vICMSSubstituto>0.00</vICMSSubstituto>";
                xmlIcms += "<vICMSSTRet>0.00</vICMSSTRet>";
                xmlIcms += "</ICMSSN500></ICMS>";

                xaux.LoadXml(xmlIcms);
                return xmlIcms;
            }
            catch (System.Exception x)
            {
                errom = "ICMS 500: Item " + x.Message;
                return "";
            }
        }
        public static string ICMS900(double bicms, double picms, double vicms, double bst, double vst, double fcpst = 0)
        {
            // CSOSN 900 has the same caller-supplied form as ICMS90, but without own FCP, so
            // FCP-ST is written with nothing subtracted.
            string xmlIcms;
            double xFCPST = 0;
            try
            {
                vCICMS = 0;
                vCBCST = 0;
                vCVST = 0;
                xmlIcms = "<ICMS><ICMSSN900><orig>0</orig><CSOSN>900</CSOSN>";
                xmlIcms = xmlIcms + "<modBC>3</modBC><vBC>" + DoubleSQL(bicms, 2) + "</vBC>";
                xmlIcms = xmlIcms + "<pICMS>" + DoubleSQL(picms, 2) + "</pICMS>";
                xmlIcms = xmlIcms + "<vICMS>" + DoubleSQL(vicms, 2) + "</vICMS>";
                // As in ICMS90, the ST tags depend on a positive vst, while bst and vst enter the
                // totals in every successful call.
                if (vst > 0)
                {
                    xmlIcms = xmlIcms + "<modBCST>5</modBCST><vBCST>" + DoubleSQL(bst, 2) + "</vBCST>";
                    xmlIcms = xmlIcms + "<pICMSST>0.00</pICMSST><vICMSST>" + DoubleSQL(vst, 2) + "</vICMSST>";
                    if (fcpst > 0 && bst > 0)
                    {
                        xFCPST = bst * fcpst / 100;
                        xFCPST = double.Parse(xFCPST.ToString("0.00"));
                        xmlIcms = xmlIcms + "<vBCFCPST>" + DoubleSQL(bst, 2) + "</vBCFCPST>";
                        xmlIcms = xmlIcms + "<pFCPST>" + DoubleSQL(fcpst, 2) + "</pFCPST>";
                        xmlIcms = xmlIcms + "<vFCPST>" + DoubleSQL(xFCPST, 2) + "</vFCPST>";
                        vFCPST += xFCPST;
                    }
                }
                xmlIcms = xmlIcms + "</ICMSSN900></ICMS>";
                xaux.LoadXml(xmlIcms);
                vBC += bicms;
                vICMS += vicms;
                vBCST += bst;
                vST += vst;
                vCICMS = vicms;
                vCBCST = bst;
                vCVST = vst;
                return xmlIcms;
            }
            catch (System.Exception x)
            {
                errom = "ICMS 900: Item " + x.Message;
                return "";
            }

        }
        //***********************************IPI*************************************
        public static string CalcIPI(double ibase, double ialiq, double iunid, int icst, double valor = 0)
        {
            // IPI group with cEnq fixed at 999. CST 0, 50 and 99 always give the taxed group. CST
            // 49 is taxed only when a rate or unit amount is given. Any other CST gives the
            // non-taxed group and leaves vIPI as it was.
            double vipii = 0; string xmlIPI;
            try
            {
                if (icst == 50 || icst == 0 || icst == 99)
                {
                    // A zero ialiq selects the per-unit form, with ibase as a quantity: 10 units
                    // at 1.50 give 15.00. With iunid also 0, this still writes a taxed group with
                    // vIPI 0.00.
                    if (ialiq == 0)
                    {
                        vipii = ibase * iunid;
                        vipii = double.Parse(vipii.ToString("0.00"));
                        xmlIPI = "<IPI><cEnq>999</cEnq><IPITrib>";
                        xmlIPI = xmlIPI + "<CST>" + icst.ToString("00") + "</CST>";
                        xmlIPI = xmlIPI + "<qUnid>" + DoubleSQL(ibase, 2) + "</qUnid>";
                        xmlIPI = xmlIPI + "<vUnid>" + DoubleSQL(iunid, 2) + "</vUnid>";
                        xmlIPI = xmlIPI + "<vIPI>" + DoubleSQL(vipii, 2) + "</vIPI>";
                        xmlIPI = xmlIPI + "</IPITrib></IPI>";
                    }
                    else
                    {
                        // Otherwise the tax is ad valorem: base 1000 at 10 gives 100.00, added to
                        // vIPI.
                        vipii = ibase * ialiq / 100;
                        vipii = double.Parse(vipii.ToString("0.00"));
                        xmlIPI = "<IPI><cEnq>999</cEnq><IPITrib>";
                        xmlIPI = xmlIPI + "<CST>" + icst.ToString("00") + "</CST>";
                        xmlIPI = xmlIPI + "<vBC>" + DoubleSQL(ibase, 2) + "</vBC>";
                        xmlIPI = xmlIPI + "<pIPI>" + DoubleSQL(ialiq, 2) + "</pIPI>";
                        xmlIPI = xmlIPI + "<vIPI>" + DoubleSQL(vipii, 2) + "</vIPI>";
                        xmlIPI = xmlIPI + "</IPITrib></IPI>";
                    }
                    vIPI += vipii;
                    xaux.LoadXml(xmlIPI);
                    return xmlIPI;
                }
                else if (icst == 49)
                {
                    // For CST 49, both ialiq and iunid at 0 mean the non-taxed group. Otherwise
                    // the taxed forms repeat the ones above, except that qUnid and vBC carry three
                    // decimals.
                    if (ialiq == 0 && iunid == 0)
                    {
                        xmlIPI = "<IPI><cEnq>999</cEnq><IPINT>";
                        xmlIPI = xmlIPI + "<CST>" + icst.ToString("00") + "</CST>";
                        xmlIPI = xmlIPI + "</IPINT></IPI>";
                        xaux.LoadXml(xmlIPI);
                        return xmlIPI;
                    }
                    else
                    {
                        if (ialiq == 0)
                        {
                            vipii = ibase * iunid;
                            vipii = double.Parse(vipii.ToString("0.00"));
                            xmlIPI = "<IPI><cEnq>999</cEnq><IPITrib>";
                            xmlIPI = xmlIPI + "<CST>" + icst.ToString("00") + "</CST>";
                            xmlIPI = xmlIPI + "<qUnid>" + DoubleSQL(ibase, 3) + "</qUnid>";
                            xmlIPI = xmlIPI + "<vUnid>" + DoubleSQL(iunid, 2) + "</vUnid>";
                            xmlIPI = xmlIPI + "<vIPI>" + DoubleSQL(vipii, 2) + "</vIPI>";
                            xmlIPI = xmlIPI + "</IPITrib></IPI>";
                        }
                        else
                        {
                            vipii = ibase * ialiq / 100;
                            vipii = double.Parse(vipii.ToString("0.00"));
                            xmlIPI = "<IPI><cEnq>999</cEnq><IPITrib>";
                            xmlIPI = xmlIPI + "<CST>" + icst.ToString("00") + "</CST>";
                            xmlIPI = xmlIPI + "<vBC>" + DoubleSQL(ibase, 3) + "</vBC>";
                            xmlIPI = xmlIPI + "<pIPI>" + DoubleSQL(ialiq, 2) + "</pIPI>";
                            xmlIPI = xmlIPI + "<vIPI>" + DoubleSQL(vipii, 2) + "</vIPI>";
                            xmlIPI = xmlIPI + "</IPITrib></IPI>";
                        }
                        vIPI += vipii;
                        xaux.LoadXml(xmlIPI);
                        return xmlIPI;
                    }
                }
                else
                {
                    // Every other CST, including a negative one written with its sign, yields the
                    // non-taxed group with only the CST.
                    xmlIPI = "<IPI><cEnq>999</cEnq><IPINT>";
                    xmlIPI = xmlIPI + "<CST>" + icst.ToString("00") + "</CST>";
                    xmlIPI = xmlIPI + "</IPINT></IPI>";
                    xaux.LoadXml(xmlIPI);
                    return xmlIPI;
                }
            }
            catch (System.Exception x)
            {
                errom = "IPI: Item " + x.Message;
                return "";
            }
        }
        public static string IPIDevol(double idevol)
        {
            try
            {
                // Returned-goods IPI with pDevol fixed at 100.00. idevol is written rounded to two
                // decimals but added to vIPIDevol as given.
                string xmlIPI = "<impostoDevol><pDevol>100.00</pDevol>";
                xmlIPI = xmlIPI + "<IPI><vIPIDevol>" + DoubleSQL(idevol, 2) + "</vIPIDevol></IPI>";
                xmlIPI = xmlIPI + "</impostoDevol>";
                vIPIDevol += idevol;
                xaux.LoadXml(xmlIPI);
                return xmlIPI;
            }
            catch (System.Exception x)
            {
                errom = "IPI Devolv.: Item " + x.Message;
                return "";
            }
        }
        #endregion
    }
}
