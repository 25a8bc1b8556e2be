/*
 * Lists the operand kinds, operator kinds and file formats used by the math code.
 */
using System;

namespace BrileLix.Math.Common.Enums
{
    public enum OperandType
    {
        FUNC = 1,
        DATE,
        NUMBER,
        CONSTANT,
        STRING,
        VARIABLE,
    }

    public enum OperatorType
    {
        LB = 1,
        RB,
        CSC = 4,
        SEC,
        COT,
        SINH,
        COSH,
        TANH,
        POW = 10,
        EXP,
        SQRT,
        LN,
        LOG,
        LOG2,
        INT = 16,
        CEIL,
        FLOOR,
        ABS,
        SIGN,
        TAN = 23,
        ATAN,
        SIN,
        ASIN,
        COS,
        ACOS,
        /// <summary>
        /// Evaluate treats POW and every value from MUL through SUB as taking two operands, so a
        /// new one-operand type must be numbered outside 30 to 41.
        /// </summary>
        MUL = 30,
        DIV,
        MOD,
        ADD = 40,
        SUB,
        ET = 60,
        UT,
        END = 255,
        ERR = 256,
    }

    public enum FileType
    {
        CSV = 0,
        BIN,
        RAF,
        ARB,
        WFM,
        TXT,
    }
}
