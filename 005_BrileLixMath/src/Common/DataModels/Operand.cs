/*
 * Classifies one formula token as the variable x, a number stored as a double, or any other text
 * kept as a string. IsNumber decides the number case by whether double.TryParse accepts the
 * token's text.
 */
using BrileLix.Math.Common.Enums;

namespace BrileLix.Math.Common.DataModels
{
    /// <summary>
    /// An operand of a formula: the variable x, a number, or any other text.
    /// </summary>
    public class Operand
    {
        public OperandType Type { get; set; }

        public object Value { get; set; }

        public Operand(string token)
        {
            // Only lowercase x is the variable; "X" falls through to the other cases.
            if (token == "x")
            {
                Type = OperandType.VARIABLE;
                Value = token;
            }
            else if (IsNumber(token))
            {
                Type = OperandType.NUMBER;
                // IsNumber already accepted this text under the same parsing rules, so Parse does
                // not throw here.
                Value = double.Parse(token);
            }
            else
            {
                Type = OperandType.STRING;
                Value = token;
            }
        }

        public Operand(OperandType type, object value)
        {
            Type = type;
            Value = value;
        }

        public static bool IsNumber(object value)
        {
            return value != null && double.TryParse(value.ToString(), out _);
        }
    }
}
