/*
 * Tests of parameter calculation. Three tests run the program through SpmRunner: trn translates
 * the model, par calculates it, and print reads values back, with 1-based indices in the order
 * parameters appear. Theory tests call ReversePolishNotation directly, with string values, to pin
 * down precedence, associativity, unary minus, number formats, and expressions that must throw.
 */
using obdera.spm.db;
using obdera.tools;

namespace spm.Tests;

/// <summary>
/// spm par: параметрический расчет и вычисление формул (ReversePolishNotation)
/// </summary>
public class ParTests
{
    /// <summary>
    /// Worked values: b = 2*3 + (2-1)^2/2 = 6.5. The child receives п = b = 6.5, so с = -6.5*2 + 1
    /// = -12. The PAR order is a=1, b=2, п=3, с=4.
    /// </summary>
    private const string Root = "+объект; код=model; тип=0; имя=Модель;\n+параметры; a=2; b=;\n"
        + "+элементы; элемент=E1; код=child; п=b;\n+формулы; b=a*3+(a-1)^2/2;\n";
    private const string Child = "+объект; код=child; тип=1; имя=Дочерний;\n+параметры; п=; с=;\n+формулы; с = -п * 2 + 1;\n";

    [Fact]
    public void Par_CalculatesFormulasAndLinks()
    {
        using var r = new SpmRunner();
        r.Write("model.spm", Root);
        r.Write("child.spm", Child);
        r.Run("trn", "model.spm");
        // The debug argument makes par print its RPN trace, which contains the marker.
        string par = r.Run("par", "debug");
        Assert.Contains("[----RPN-->", par);
        // Commas become dots, so the check does not depend on the decimal separator of the current
        // culture.
        string print = r.Run("print", "PAR").Replace(',', '.');
        Assert.Contains("PAR\t2\t6.5", print);  // b
        Assert.Contains("PAR\t3\t6.5", print);  // п = b
        Assert.Contains("PAR\t4\t-12", print);  // с = -п*2+1
    }

    [Fact]
    public void Par_UndefinedInputLeavesResultUndefined()
    {
        using var r = new SpmRunner();
        // b depends on c, which has no value, so b stays undefined (PAR 2) instead of being
        // computed.
        r.Write("model.spm", "+объект; код=model; тип=0; имя=Модель;\n+параметры; a=2; b=; c=;\n+формулы; b=c*2+a;\n");
        r.Run("trn", "model.spm");
        Assert.Contains("не принесла результата", r.Run("par"));
        Assert.Contains("PARUNDEF\t2\tTrue", r.Run("print", "PARUNDEF"));
    }

    [Fact]
    public void Par_BadFormulaSkippedOthersCalculated()
    {
        using var r = new SpmRunner();
        r.Write("model.spm", "+объект; код=model; тип=0; имя=Модель;\n+параметры; a=2; b=; c=; d=;\n+формулы; b=a*2; d=a*x; c=a+1;\n");
        r.Run("trn", "model.spm");
        spmDB db = spmDBManager.ReadFromBinaryFile(r.Path("spd/model.spd"));
        // Since d=a*x is still reported below, the text replaced here is b=a*2. The base on disk
        // now holds a formula with no '='.
        spmDBManager.SetStringValue(db, "FOR", 1, "a*2");  // формула без '='
        spmDBManager.WriteToBinaryFile(r.Path("spd/model.spd"), db);
        string par = r.Run("par");
        Assert.DoesNotContain("Unhandled exception", par);
        Assert.Contains("Ошибка вычисления формулы \"d=a*x\"", par);  // x - нет такого параметра
        // c = 2+1 = 3 even though the other two formulas failed. PAR order is a, b, c, d.
        Assert.Contains("PAR\t3\t3", r.Run("print", "PAR"));  // c
    }

    [Theory]
    [InlineData("a*3+(a-1)^2/2", 6.5)]  // приоритет, скобки, степень
    [InlineData("2^3^2", 512)]          // степень правоассоциативна
    [InlineData("10-4-3", 3)]           // вычитание левоассоциативно
    [InlineData("-a^2", -4)]            // унарный минус в начале, слабее степени
    [InlineData("a*-(a+1)", -6)]        // унарный минус после оператора
    [InlineData("1,5*a+0.25", 3.25)]    // оба разделителя в числах
    [InlineData("2.5E-1*4", 1)]         // порядок числа
    [InlineData("п*с", 0.75)]           // кириллица, значения с ',' и '.'
    public void Rpn_Rules(string expression, double expected)
    {
        // Values use both ',' and '.' as decimal separators: п*с = 1.5*0.5 = 0.75. Worked cases:
        // 2^3^2 = 2^9 = 512, not 64; -a^2 = -(4); a*-(a+1) = 2*-3 = -6.
        var values = new Dictionary<string, string> { ["a"] = "2", ["п"] = "1,5", ["с"] = "0.5" };
        // GetResult returns decimal, so the double from InlineData is converted before comparing.
        Assert.Equal((decimal)expected, new ReversePolishNotation(false).GetResult(expression, values));
    }

    [Theory]
    [InlineData("a*x")]     // нет значения имени
    [InlineData("(a+1")]    // нет закрывающей скобки
    [InlineData("a+1)")]    // нет открывающей скобки
    [InlineData("a*")]      // не хватает операнда
    public void Rpn_Errors(string expression)
    {
        var values = new Dictionary<string, string> { ["a"] = "2" };
        // ThrowsAny accepts any exception type, so only the failure itself is tested, not its
        // kind.
        Assert.ThrowsAny<Exception>(() => new ReversePolishNotation(false).GetResult(expression, values));
    }
}
