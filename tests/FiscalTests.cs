/*
 * The tests call the static builders on `fiscal` with small round numbers and compare the XML
 * fragments they return, so rounding, decimal places and two-digit CST padding are all fixed by
 * the expected strings. Some builders also add their amount to static totals on `fiscal`. The
 * tests read those totals through reflection with Total, or directly through vIPI. Because the
 * totals are shared across the whole run, a test reads the total before its calls and compares
 * only the difference. Each family ends by clearing errom, forcing a failure, and checking for an
 * empty result and that family's message prefix.
 */
using System.Reflection;
using Xunit;

namespace DaltaTro.Tests
{
  /// <summary>
  /// The tax groups of an invoice item, one test per family. An amount too large to print (it
  /// overflows when read back) is the way into each error path.
  /// </summary>
  public class FiscalTests : Teste
  {
    /// <summary>An invoice total or per-item amount kept by the class.</summary>
    private static double Total(string nome) =>
      (double)typeof(fiscal).GetField(nome, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

    [Fact]
    public void PIS()
    {
      // 250 at 1.65% is 4.125, which is written as 4.13, and CST 1 is written as 01.
      Assert.Equal("<PIS><PISAliq><CST>01</CST><vBC>250.00</vBC><pPIS>1.65</pPIS><vPIS>4.13</vPIS></PISAliq></PIS>", fiscal.PISAliq(250, 1.65, 1));
      // Quantity base: 10 units at 0.50 each gives 5.00, and the quantity is printed with two
      // decimals.
      Assert.Equal("<PIS><PISQtde><CST>03</CST><qBCProd>10.00</qBCProd><vAliqProd>0.50</vAliqProd><vPIS>5.00</vPIS></PISQtde></PIS>", fiscal.PISQuant(10, 0.5, 3));
      // The not-taxed group carries only the CST.
      Assert.Equal("<PIS><PISNT><CST>04</CST></PISNT></PIS>", fiscal.PISNT(4));
      // vPIS may already hold amounts from earlier calls in the run, so only the change is
      // checked.
      double antes = Total("vPIS");
      // The rate is written as a bare 0, not with two decimals, while the base 100 and the amount
      // 2.50 use two decimals.
      Assert.Equal("<PIS><PISOutr><CST>99</CST><vBC>100.00</vBC><pPIS>0</pPIS><vPIS>2.50</vPIS></PISOutr></PIS>", fiscal.PISOutros(100, 2.5, 99));
      // The amount written counts in the invoice total and as the item's PIS.
      Assert.Equal(2.5, Total("vPIS") - antes, 6);
      // No before-reading is taken here, so vCPis holds this call's value rather than a running
      // sum.
      Assert.Equal(2.5, Total("vCPis"));

      // Cleared so the prefix check sees only the message from the failing call below.
      fiscal.errom = "";
      // A failed build returns an empty string instead of a fragment.
      Assert.Equal("", fiscal.PISQuant(double.MaxValue, 1, 1));
      Assert.StartsWith("PIS Quant.: Item ", fiscal.errom);
    }

    [Fact]
    public void COFINS()
    {
      // 250 at 7.6% gives exactly 19.00.
      Assert.Equal("<COFINS><COFINSAliq><CST>01</CST><vBC>250.00</vBC><pCOFINS>7.60</pCOFINS><vCOFINS>19.00</vCOFINS></COFINSAliq></COFINS>", fiscal.COFINSAliq(250, 7.6, 1));
      // 10 units at 0.25 each gives 2.50.
      Assert.Equal("<COFINS><COFINSQtde><CST>03</CST><qBCProd>10.00</qBCProd><vAliqProd>0.25</vAliqProd><vCOFINS>2.50</vCOFINS></COFINSQtde></COFINS>", fiscal.COFINSQuant(10, 0.25, 3));
      Assert.Equal("<COFINS><COFINSNT><CST>06</CST></COFINSNT></COFINS>", fiscal.COFINSNT(6));
      double antes = Total("vCOFINS");
      // Only the amounts are checked; the enclosing group tags are not.
      Assert.Contains("<vBC>100.00</vBC><pCOFINS>0</pCOFINS><vCOFINS>7.60</vCOFINS>", fiscal.COFINSOutros(100, 7.6, 99));
      Assert.Equal(7.6, Total("vCOFINS") - antes, 6);
      // As with vCPis, this is the value for this item alone.
      Assert.Equal(7.6, Total("vCCof"));

      fiscal.errom = "";
      Assert.Equal("", fiscal.COFINSQuant(double.MaxValue, 1, 1));
      Assert.StartsWith("COFINS Quant.: Item ", fiscal.errom);
    }

    [Fact]
    public void ICMS()
    {
      // 18% of 1000 is 180.00, and the FCP at 2% is 20.00. The origin 0 and modBC 3 are fixed in
      // the output.
      Assert.Equal("<ICMS><ICMS00><orig>0</orig><CST>00</CST><modBC>3</modBC><vBC>1000.00</vBC><pICMS>18.00</pICMS><vICMS>180.00</vICMS>" +
                   "<pFCP>2.00</pFCP><vFCP>20.00</vFCP></ICMS00></ICMS>", fiscal.ICMS00(1000, 18, 2));
      // Substitution: base 1000 + 40% margin, 80% of it kept = 1120; 18% = 201.60, less own 180.00.
      Assert.Contains("<pRedBCST>20.00</pRedBCST><vBCST>1120.00</vBCST><pICMSST>18.00</pICMSST><vICMSST>21.60</vICMSST>",
                      fiscal.ICMS10(1000, 18, 0, 40, 80, 18));
      // Reduced base (60% kept) with a reason code: 180.00 - 108.00 relieved.
      Assert.Contains("<pRedBC>40.00</pRedBC><vBC>600.00</vBC><pICMS>18.00</pICMS><vICMS>108.00</vICMS><vICMSDeson>72.00</vICMSDeson><motDesICMS>9</motDesICMS>",
                      fiscal.ICMS20(1000, 18, 60, 0, 9));
      // No ST reduction is written as a 0 percent reduction of the full ST base.
      Assert.Contains("<pRedBCST>0.00</pRedBCST><vBCST>1400.00</vBCST>", fiscal.ICMS10(1000, 18, 0, 40, 0, 18));
      // ICMS30 has no own-tax deduction in this check, only the ST base: 1000 plus the 40% margin
      // is 1400.
      Assert.Contains("<pRedBCST>0.00</pRedBCST><vBCST>1400.00</vBCST>", fiscal.ICMS30(1000, 40, 0, 18));
      // Reduced own base and no ST reduction: the ST due has the own ICMS taken off, but no ST
      // base was reduced, so nothing is relieved.
      Assert.Contains("<pRedBCST>0.00</pRedBCST><vBCST>1400.00</vBCST><pICMSST>18.00</pICMSST><vICMSST>144.00</vICMSST></ICMS70>",
                      fiscal.ICMS70(1000, 18, 60, 40, 0, 18, 0, 0, 9));
      // ICMS20 above relieved 72.00, yet this reads 0 after ICMS70, so the value is replaced per
      // item and not added up.
      Assert.Equal(0.0, Total("vCDeson"));
      // Only the origin and the CST passed in are written; the base and rate arguments leave no
      // trace.
      Assert.Equal("<ICMS><ICMS40><orig>0</orig><CST>41</CST></ICMS40></ICMS>", fiscal.ICMS40(41, 1000, 18));
      // With 100% deferred, the whole 180.00 of the operation moves to vICMSDif and the ICMS due
      // is 0.00.
      Assert.Contains("<vICMSOp>180.00</vICMSOp><pDif>100.00</pDif><vICMSDif>180.00</vICMSDif><vICMS>0.00</vICMS>", fiscal.ICMS51(1000, 18, 0, 100));
      // 60% of the base kept is a 40% reduction.
      Assert.Contains("<pRedBC>40.00</pRedBC><vBC>600.00</vBC>", fiscal.ICMS51(1000, 18, 60, 0));
      // The same amounts give the ICMSST group when the fourth argument is 6656.
      Assert.StartsWith("<ICMS><ICMSST><orig>0</orig><CST>60</CST><vBCSTRet>500.00</vBCSTRet>", fiscal.ICMS60(500, 18, 40, "6656"));
      // With 5405 they give the ICMS60 group, which also carries pST.
      Assert.StartsWith("<ICMS><ICMS60><orig>0</orig><CST>60</CST><vBCSTRet>500.00</vBCSTRet><pST>18.00</pST>", fiscal.ICMS60(500, 18, 40, "5405"));

      fiscal.errom = "";
      // In this family a one-character fourth argument is the failure path, not an overflowing
      // amount.
      Assert.Equal("", fiscal.ICMS60(500, 18, 40, "5"));
      Assert.StartsWith("ICMS 60: Item ", fiscal.errom);
    }

    [Fact]
    public void ICMSDoSimplesNacional()
    {
      // A credit of 2.5% on 1000 is 25.00.
      Assert.Contains("<CSOSN>101</CSOSN><pCredSN>2.50</pCredSN><vCredICMSSN>25.00</vCredICMSSN>", fiscal.ICMS101(1000, 2.5));
      // The CSOSN passed in (400) is written inside the SN102 group.
      Assert.Equal("<ICMS><ICMSSN102><orig>0</orig><CSOSN>400</CSOSN></ICMSSN102></ICMS>", fiscal.ICMS102(400));
      // The ST values match the ICMS10 example (1120.00 and 21.60), and the credit is 18% of 1000,
      // which is 180.00.
      Assert.Contains("<vBCST>1120.00</vBCST><pICMSST>18.00</pICMSST><vICMSST>21.60</vICMSST><pCredSN>18.00</pCredSN><vCredICMSSN>180.00</vCredICMSSN>",
                      fiscal.ICMS201(1000, 18, 40, 18, 80, 0));
      // Base 1400 at 18% is 252.00 in full; unlike ICMS10, no own ICMS is taken off.
      Assert.Contains("<pRedBCST>0.00</pRedBCST><vBCST>1400.00</vBCST><pICMSST>18.00</pICMSST><vICMSST>252.00</vICMSST>", fiscal.ICMS202(202, 1000, 40, 18, 0));

      fiscal.errom = "";
      Assert.Equal("", fiscal.ICMS201(double.MaxValue, 18, 40, 18, 80, 0));
      Assert.StartsWith("ICMS 201: Item ", fiscal.errom);
    }

    [Fact]
    public void IPI()
    {
      // vIPI is a public static running total, so the change across this test is what gets
      // checked.
      double antes = fiscal.vIPI;
      // 1000 at 10% is 100.00, in the taxed group with cEnq 999.
      Assert.Equal("<IPI><cEnq>999</cEnq><IPITrib><CST>50</CST><vBC>1000.00</vBC><pIPI>10.00</pIPI><vIPI>100.00</vIPI></IPITrib></IPI>", fiscal.CalcIPI(1000, 10, 0, 50));
      // A unit amount with no rate taxes by quantity: 12 units at 1.50 is 18.00, with the quantity
      // at two decimals under CST 0.
      Assert.Contains("<qUnid>12.00</qUnid><vUnid>1.50</vUnid><vIPI>18.00</vIPI>", fiscal.CalcIPI(12, 0, 1.5, 0));
      // Under CST 49 the same quantity is printed with three decimals.
      Assert.Contains("<qUnid>12.000</qUnid><vUnid>1.50</vUnid><vIPI>18.00</vIPI>", fiscal.CalcIPI(12, 0, 1.5, 49));
      // With neither rate nor unit amount, the not-taxed group is written.
      Assert.Equal("<IPI><cEnq>999</cEnq><IPINT><CST>49</CST></IPINT></IPI>", fiscal.CalcIPI(12, 0, 0, 49));
      // CST 53 also gives the not-taxed group, even when a 10% rate is passed.
      Assert.Equal("<IPI><cEnq>999</cEnq><IPINT><CST>53</CST></IPINT></IPI>", fiscal.CalcIPI(1000, 10, 0, 53));
      // The return group always states pDevol as 100.00.
      Assert.Equal("<impostoDevol><pDevol>100.00</pDevol><IPI><vIPIDevol>5.00</vIPIDevol></IPI></impostoDevol>", fiscal.IPIDevol(5));

      fiscal.errom = "";
      Assert.Equal("", fiscal.CalcIPI(double.MaxValue, 0, 1, 50));
      Assert.StartsWith("IPI: Item ", fiscal.errom);
      // 136 is 100 + 18 + 18. The two not-taxed calls, the return and the failed call add nothing.
      Assert.Equal(136.0, fiscal.vIPI - antes, 6);
    }
  }
}
