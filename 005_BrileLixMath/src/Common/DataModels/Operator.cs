using BrileLix.Math.Common.Enums;

namespace BrileLix.Math.Common.DataModels
{
    /// <summary>
    /// An operator or function of a formula.
    /// </summary>
    public class Operator
    {
        /// <summary>
        /// Function names, longer names first so that "sinh" wins over "sin" and "log2" over "log".
        /// </summary>
        private static readonly string[] Functions = { "sinh", "cosh", "tanh", "asin", "acos", "atan", "sqrt", "ceil", "floor", "sign", "log2", "log", "ln", "exp", "int", "abs", "sin", "cos", "tan", "csc", "sec", "cot" };

        private static readonly Dictionary<string, OperatorType> Symbols = new Dictionary<string, OperatorType>()
        {
            { "(", OperatorType.LB }, { ")", OperatorType.RB }, { "^", OperatorType.POW }, { "*", OperatorType.MUL },
            { "/", OperatorType.DIV }, { "%", OperatorType.MOD }, { "+", OperatorType.ADD }, { "-", OperatorType.SUB },
        };

        public OperatorType Type { get; set; }

        public string Value { get; set; }

        public Operator(OperatorType type, string value)
        {
            Type = type;
            Value = value;
        }

        /// <summary>
        /// Widens the one-character token found at index of exp to the full function name that
        /// starts there, and moves index to that name's last character.
        /// </summary>
        public static string AdjustOperator(string token, string exp, ref int index)
        {
            foreach (string name in Functions)
            {
                if (string.CompareOrdinal(exp, index, name, 0, name.Length) == 0)
                {
                    index += name.Length - 1;
                    return name;
                }
            }
            return token;
        }

        public static OperatorType ConvertOperator(string token)
        {
            if (Symbols.TryGetValue(token, out OperatorType type))
                return type;
            return Functions.Contains(token) ? Enum.Parse<OperatorType>(token, true) : OperatorType.ERR;
        }

        /// <summary>
        /// Greater than 0 when first binds tighter than second: functions, then ^, then * / %,
        /// then + -, then the comparisons; any other type binds loosest.
        /// </summary>
        public static int ComparePriority(OperatorType first, OperatorType second)
        {
            return Level(first) - Level(second);
        }

        private static int Level(OperatorType type)
        {
            int value = (int)type;
            if (type == OperatorType.POW)
                return 4;
            if (value < (int)OperatorType.MUL)
                return 5;
            if (value < (int)OperatorType.ADD)
                return 3;
            if (value < (int)OperatorType.ET)
                return 2;
            return value < (int)OperatorType.END ? 1 : 0;
        }
    }
}
