/*
 * GetResult first turns the whole expression into a postfix token list with ToRPN, then evaluates
 * that list on a decimal stack. Names are looked up in the values dictionary, and their text, like
 * number tokens, goes through ParseNumber. Structural errors surface as FormatException, from
 * ToRPN for parentheses and from Pop or the leftover check for missing or extra operands, while an
 * unknown name gives ArgumentException. For example "a*3+(a-1)^2/2" with a = 4 becomes a 3 * a 1 -
 * 2 ^ 2 / + and evaluates to 12 + 4.5 = 16.5.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace obdera.tools
{
    /// <summary>
    /// Вычисление выражения (правой части формулы): перевод в обратную польскую запись
    /// алгоритмом сортировочной станции, затем вычисление по стеку.
    /// Числа с '.' или ',' и порядком (1E-05), имена параметров из словаря значений,
    /// операции + - * / ^, скобки, унарный минус
    /// </summary>
    public class ReversePolishNotation
    {
        private const string Operators = "+-*/^";
        /// <summary>
        /// Internal token for unary minus, kept apart from binary "-" so GetResult knows to pop one
        /// operand.
        /// </summary>
        private const string UnaryMinus = "~";

        private bool _debug;

        /// <summary>
        /// </summary>
        /// <param name="debug">Писать шаги вычисления в консоль</param>
        public ReversePolishNotation(bool debug)
        {
            _debug = debug;
        }

        private void SayInfo(string msg)
        {
            // With debug off no time is read and nothing is written.
            if (!_debug)
            {
                return;
            }
            DateTime dt = DateTime.Now;
            Console.WriteLine(String.Format("[----RPN-->{0:00}:{1:00}:{2:00}.{3:000}] {4}: {5}",
                dt.Hour, dt.Minute, dt.Second, dt.Millisecond,
                    "    Информация", msg));
        }

        /// <summary>
        /// Значение выражения
        /// </summary>
        /// <param name="expression">Выражение, например a*3+(a-1)^2/2</param>
        /// <param name="values">Значения имен (float.ToString() в текущей культуре)</param>
        public decimal GetResult(string expression, Dictionary<string, string> values)
        {
            List<string> rpn = ToRPN(expression);
            SayInfo("ОПЗ: " + String.Join(" ", rpn));

            Stack<decimal> stack = new Stack<decimal>();
            foreach (string token in rpn)
            {
                if (token == UnaryMinus)
                {
                    decimal x = Pop(stack, expression);
                    stack.Push(-x);
                    SayInfo(String.Format("-({0}) = {1}", x, -x));
                }
                else if (token.Length == 1 && Operators.Contains(token))
                {
                    // The right operand is popped first: for "8 2 -" y = 2, x = 8 and the result
                    // is 6.
                    decimal y = Pop(stack, expression);
                    decimal x = Pop(stack, expression);
                    decimal r = 0;
                    switch (token)
                    {
                        case "+": r = x + y; break;
                        case "-": r = x - y; break;
                        case "*": r = x * y; break;
                        // Division by zero throws DivideByZeroException from decimal division.
                        case "/": r = x / y; break;
                        // Power is computed in double: the result can lose precision, and a NaN or
                        // out-of-range double, such as (-8)^0.5, makes the cast throw
                        // OverflowException.
                        case "^": r = (decimal)Math.Pow((double)x, (double)y); break;
                    }
                    stack.Push(r);
                    SayInfo(String.Format("{0} {1} {2} = {3}", x, token, y, r));
                }
                else if (Char.IsDigit(token[0]) || token[0] == '.' || token[0] == ',')
                {
                    stack.Push(ParseNumber(token));
                }
                else
                {
                    // A name must be present as a key in values, compared with the dictionary's
                    // own comparer.
                    if (!values.ContainsKey(token))
                    {
                        throw new ArgumentException(String.Format("Нет значения для \"{0}\" в выражении: {1}", token, expression));
                    }
                    decimal v = ParseNumber(values[token]);
                    stack.Push(v);
                    SayInfo(String.Format("{0} = {1}", token, v));
                }
            }

            // An empty or blank expression yields no tokens, so this pop throws the
            // missing-operand FormatException.
            decimal result = Pop(stack, expression);
            // Leftovers mean operands with no operator between them, as in "2 3".
            if (stack.Count > 0)
            {
                throw new FormatException("Ошибка в выражении (лишний операнд): " + expression);
            }
            SayInfo("Результат: " + result);
            return result;
        }

        private static decimal Pop(Stack<decimal> stack, string expression)
        {
            if (stack.Count == 0)
            {
                throw new FormatException("Ошибка в выражении (не хватает операнда): " + expression);
            }
            return stack.Pop();
        }

        /// <summary>
        /// Число с разделителем текущей культуры, иначе с '.' или ','
        /// </summary>
        private static decimal ParseNumber(string text)
        {
            decimal d;
            // Current culture goes first, then '.' as separator: with a comma culture "12,5"
            // parses at once, while "12.5" fails and parses in the fallback; text neither accepts,
            // such as "1.2.3", makes Decimal.Parse throw FormatException.
            if (Decimal.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out d))
            {
                return d;
            }
            return Decimal.Parse(text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Unary minus ranks below ^, so -2^2 becomes 2 2 ^ ~ and gives -4. It ranks above * and /,
        /// so -2*3 becomes 2 ~ 3 *. "(" gets 0.
        /// </summary>
        private static int Priority(string op)
        {
            switch (op)
            {
                case "+":
                case "-": return 1;
                case "*":
                case "/": return 2;
                case UnaryMinus: return 3;
                case "^": return 4;
            }
            return 0;
        }

        /// <summary>
        /// Перевод выражения в обратную польскую запись (алгоритм сортировочной станции)
        /// </summary>
        private static List<string> ToRPN(string expression)
        {
            List<string> output = new List<string>();
            Stack<string> ops = new Stack<string>();
            // True at the start and after "(" or an operator, false after an operand or ")"; only
            // while it is true is "-" read as unary.
            bool expectOperand = true; // ожидается операнд: минус здесь унарный
            int i = 0;
            while (i < expression.Length)
            {
                char c = expression[i];
                if (Char.IsWhiteSpace(c))
                {
                    i++;
                    continue;
                }
                if (c == '(')
                {
                    ops.Push("(");
                    expectOperand = true;
                    i++;
                    continue;
                }
                if (c == ')')
                {
                    while (ops.Count > 0 && ops.Peek() != "(")
                    {
                        output.Add(ops.Pop());
                    }
                    // The stack emptied without reaching "(": more closing than opening
                    // parentheses.
                    if (ops.Count == 0)
                    {
                        throw new FormatException("Ошибка в выражении (нет открывающей скобки): " + expression);
                    }
                    ops.Pop();
                    expectOperand = false;
                    i++;
                    continue;
                }
                if (Operators.IndexOf(c) >= 0)
                {
                    string op = c.ToString();
                    // expectOperand stays true after a unary minus, so "--3" gives 3 ~ ~ = 3; a
                    // leading "+" is taken as binary and later runs out of operands.
                    if (expectOperand && op == "-")
                    {
                        // префиксный оператор: из стека ничего не выталкиваем
                        ops.Push(UnaryMinus);
                    }
                    else
                    {
                        // ^ правоассоциативна, остальные левоассоциативны
                        while (ops.Count > 0 && ops.Peek() != "(" &&
                            (Priority(ops.Peek()) > Priority(op) || (Priority(ops.Peek()) == Priority(op) && op != "^")))
                        {
                            // Equal priority pops for left-associative operators, so 8-3-2 gives 8
                            // 3 - 2 - = 3, while 2^3^2 keeps both ^ and gives 2 3 2 ^ ^ = 512.
                            output.Add(ops.Pop());
                        }
                        ops.Push(op);
                        expectOperand = true;
                    }
                    i++;
                    continue;
                }

                // Операнд: число (с порядком 1E-05) или имя до ближайшего оператора, скобки или пробела
                int start = i;
                // Digits, '.' and ',' are read as one token, so "1,5" stays whole; an E or e joins
                // it only when digits follow, with an optional sign, as in "1E-05".
                if (Char.IsDigit(c) || c == '.' || c == ',')
                {
                    while (i < expression.Length && (Char.IsDigit(expression[i]) || expression[i] == '.' || expression[i] == ','))
                    {
                        i++;
                    }
                    if (i < expression.Length && (expression[i] == 'E' || expression[i] == 'e'))
                    {
                        int j = i + 1;
                        if (j < expression.Length && (expression[j] == '+' || expression[j] == '-'))
                        {
                            j++;
                        }
                        if (j < expression.Length && Char.IsDigit(expression[j]))
                        {
                            i = j;
                            while (i < expression.Length && Char.IsDigit(expression[i]))
                            {
                                i++;
                            }
                        }
                    }
                }
                else
                {
                    // A name runs to the next space, operator or parenthesis, so it may hold
                    // digits after its first character, as in "t2".
                    while (i < expression.Length && !Char.IsWhiteSpace(expression[i]) &&
                        Operators.IndexOf(expression[i]) < 0 && expression[i] != '(' && expression[i] != ')')
                    {
                        i++;
                    }
                }
                output.Add(expression.Substring(start, i - start));
                // After any operand a following "-" is binary.
                expectOperand = false;
            }
            while (ops.Count > 0)
            {
                string op = ops.Pop();
                // An unclosed "(" is only found here, when the remaining operators are flushed.
                if (op == "(")
                {
                    throw new FormatException("Ошибка в выражении (нет закрывающей скобки): " + expression);
                }
                output.Add(op);
            }
            return output;
        }
    }
}
