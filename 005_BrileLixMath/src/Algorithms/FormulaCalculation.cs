/*
 * Turns an infix formula into a postfix stack of Operand and Operator objects, then evaluates that
 * stack for one number. InfixToPostfix runs a shunting-yard pass. Text between operators becomes
 * operands on an output stack, while operators wait on a second stack ordered by
 * Operator.ComparePriority. The output is then reversed into the caller's stack so that the first
 * postfix token is on top. Evaluate walks that stack from top to bottom without popping it, writes
 * the variable into each VARIABLE operand and reduces operators on a working stack. One converted
 * stack can therefore be evaluated again for each new variable value.
 */
using System;
using System.Collections.Generic;
using BrileLix.Math.Common.DataModels;
using BrileLix.Math.Common.Enums;
using BrileLix.Math.Common.Utility;
namespace BrileLix.Math.Algorithms
{
    /// <summary>
    /// 公式计算类
    /// </summary>
    public class FormulaCalculation
    {
        /// <summary>
        /// 将中缀表达式转为后缀表达式
        /// </summary>
        /// <param name="exp">中缀表达式</param>
        /// <param name="tokens">后缀表达式</param>
        public static bool InfixToPostfix(string exp, ref Stack<Object> tokens)
        {
            // The caller's stack is emptied first, so on a false return it is left empty rather
            // than holding tokens from an earlier formula.
            tokens.Clear();
            // Blank or whitespace-only input gives false; a null exp throws here, because Trim is
            // called on it.
            if (exp.Trim() == "")
            {
                return false;
            }

            // When FormulaUtil.IsMatching rejects exp, false comes back with tokens still empty.
            if (!FormulaUtil.IsMatching(exp))
            {
                return false;
            }

            // A leading minus has no left operand, so a 0 is put in front: "-3+4" becomes "0-3+4",
            // which the two-operand SUB can evaluate.
            if (exp.StartsWith('-'))
                exp = "0" + exp;

            // The same is done for a minus right after an opening bracket: "2*(-3)" becomes
            // "2*(0-3)". Only the exact two characters "(-" are matched, so "( -3" with a space
            // between is left unchanged.
            exp = exp.Replace("(-", "(0-");

            // s collects the output in postfix order; o holds operators and opening brackets that
            // are still waiting for their right-hand side.
            Stack<Object> s = new Stack<Object>();
            Stack<Operator> o = new Stack<Operator>();
            OperatorType optype = OperatorType.ERR;
            string operandText = "";
            string token = "";
            int index = 0;

            // The appended "@" is an end marker: when it is the next operator found, every
            // remaining operator is flushed to s and the outer loop ends, which is that loop's
            // only exit.
            exp = exp + "@";
            while (true)
            {
                // Each pass consumes the text up to and including the next operator: index is
                // where FormulaUtil.FindOperator places it, the text before it is the operand, and
                // the single character at index is the token.
                index = FormulaUtil.FindOperator(exp, "");
                operandText = exp.Substring(0, index).Trim();
                token = exp.Substring(index, 1);

                // Text between two adjacent operators, as between ")" and "*", is empty after Trim
                // and adds no operand.
                if (operandText != "")
                    s.Push(new Operand(operandText));

                if (token == "@")
                {
                    // Operators left on o at the end are popped from the top down, so the most
                    // recently pushed one is written to s first.
                    while (o.Count > 0)
                    {
                        s.Push(o.Pop());
                    }
                    break;
                }
                else if (token == "(")
                {
                    // An opening bracket goes on o and acts as a floor: no later operator pops
                    // past it until the matching ")" arrives.
                    o.Push(new Operator(OperatorType.LB, "("));
                    exp = exp.Substring(index + 1).Trim();
                }
                else if (token == ")")
                {
                    // A closing bracket moves operators from o to s up to the nearest LB, then
                    // drops that LB, so neither bracket is written to s here. For "(1+2)", "(" is
                    // pushed, 1 goes to s, "+" is pushed on top of LB, 2 goes to s, and ")" moves
                    // "+" across, leaving s as 1 2 +.
                    while (o.Count > 0)
                    {
                        if (o.Peek().Type != OperatorType.LB)
                        {
                            s.Push(o.Pop());
                        }
                        else
                        {
                            o.Pop();
                            break;
                        }
                    }
                    exp = exp.Substring(index + 1).Trim();
                }
                else
                {
                    // Operator.AdjustOperator receives the rest of exp and index by reference, so
                    // it can replace the one-character token and move index; each Substring(index
                    // + 1) below cuts from wherever it leaves index.
                    token = Operator.AdjustOperator(token, exp, ref index);

                    optype = Operator.ConvertOperator(token);
                    // With o empty or an open bracket on top there is nothing to compare with, so
                    // the operator is pushed at once. The continue skips the shared cut at the end
                    // of this branch, because exp has already been cut here.
                    if (o.Count == 0 || o.Peek().Type == OperatorType.LB)
                    {
                        o.Push(new Operator(optype, token));
                        exp = exp.Substring(index + 1).Trim();
                        continue;
                    }

                    // An operator that outranks the top of o, by Operator.ComparePriority, waits
                    // above it, so it will be written to s before the lower one.
                    if (Operator.ComparePriority(optype, o.Peek().Type) > 0)
                    {
                        o.Push(new Operator(optype, token));
                    }
                    else
                    {
                        // Otherwise, operators on o that the new one does not outrank
                        // (ComparePriority <= 0) go to s one by one, stopping at an LB or at one
                        // it does outrank; then the new operator is pushed. A result of 0 pops
                        // too, so of two operators of equal rank the earlier is written first.
                        // "8-3-2" thus becomes (8-3)-2, provided ComparePriority gives 0 for SUB
                        // against SUB.
                        while (o.Count > 0)
                        {
                            if (Operator.ComparePriority(optype, o.Peek().Type) <= 0 && o.Peek().Type != OperatorType.LB)
                            {
                                s.Push(o.Pop());
                                // If that pop emptied o, the while condition would end the loop
                                // without pushing the new operator, so it is pushed here before
                                // leaving.
                                if (o.Count == 0)
                                {
                                    o.Push(new Operator(optype, token));
                                    break;
                                }
                                continue;
                            }
                            else
                            {
                                o.Push(new Operator(optype, token));
                                break;
                            }
                        }
                    }
                    // Both pushing paths above end here, cutting exp past the operator and
                    // trimming the spaces around the rest.
                    exp = exp.Substring(index + 1).Trim();
                }
            }

            // s holds the postfix sequence with the last token on top; reversing it into tokens
            // puts the first token on top. For "1+2*3", s holds 1 2 3 * + from bottom to top, and
            // tokens pops 1 first.
            while (s.Count > 0)
                tokens.Push(s.Pop());

            // True only means the text was converted; operand counts are not checked here, and
            // Evaluate finds those problems as it runs.
            return true;
        }

        /// <summary>
        /// Evaluates the postfix stack from InfixToPostfix for one value of the variable. Returns
        /// null for an empty stack, when an operator lacks an operand, or when the tokens do not
        /// reduce to exactly one value.
        /// </summary>
        public static Object Evaluate(double variable, Stack<Object> expression)
        {
            // An empty stack, such as one left by a false return from InfixToPostfix, gives null
            // without using variable.
            if (expression.Count == 0)
                return null;

            Object result = null;
            // tmp_stack holds operands awaiting an operator; each operator replaces the operands
            // it takes with one NUMBER operand holding its result.
            Stack<Operand> tmp_stack = new Stack<Operand>();
            // Enumerating a Stack runs from top to bottom without removing anything, so tokens are
            // read in postfix order and expression stays intact for later calls.
            foreach (Object i in expression)
            {
                switch (i)
                {
                    case Operand:
                        // The VARIABLE operand object itself is overwritten, so the value stays
                        // stored in expression after the call until the next call writes its own
                        // value over it.
                        if (((Operand)i).Type == OperandType.VARIABLE)
                            ((Operand)i).Value = variable;
                        tmp_stack.Push((Operand)i);
                        break;
                    default:
                        // An operator short of operands, as the "*" of "2*-3", leaves the
                        // expression malformed.
                        OperatorType type = ((Operator)i).Type;
                        // POW, and every type numbered from MUL to SUB in OperatorType, takes two
                        // operands; all other types take one. For example, "-" with only one
                        // operand on tmp_stack returns null here instead of failing on Pop.
                        if (tmp_stack.Count < (type == OperatorType.POW || (type >= OperatorType.MUL && type <= OperatorType.SUB) ? 2 : 1))
                            return null;
                        switch (type)
                        {
                            case OperatorType.POW:
                                // The right operand is on top, so it is popped first. For 10 4 -,
                                // SUB pops 4 as r_oper and 10 as l_oper and pushes 6; in the same
                                // way POW with l_oper 2 and r_oper 3 gives 8.
                                Operand r_oper = tmp_stack.Pop();
                                Operand l_oper = tmp_stack.Pop();

                                // Both values must pass Operand.IsNumber and are then turned into
                                // doubles by parsing their text. A failed check throws instead of
                                // returning null, so callers see two kinds of failure: null for a
                                // malformed sequence, and an exception for a bad operand or
                                // argument.
                                if (Operand.IsNumber(r_oper.Value) && Operand.IsNumber(l_oper.Value))
                                    tmp_stack.Push(new Operand(OperandType.NUMBER, System.Math.Pow(double.Parse(l_oper.Value.ToString()), double.Parse(r_oper.Value.ToString()))));
                                else
                                    throw new Exception("乘方运算的两个操作数必须均为数字");

                                break;
                            case OperatorType.MUL:
                                r_oper = tmp_stack.Pop();
                                l_oper = tmp_stack.Pop();

                                if (Operand.IsNumber(r_oper.Value) && Operand.IsNumber(l_oper.Value))
                                    tmp_stack.Push(new Operand(OperandType.NUMBER, double.Parse(l_oper.Value.ToString()) * double.Parse(r_oper.Value.ToString())));
                                else
                                    throw new Exception("乘运算的两个操作数必须均为数字");

                                break;
                            case OperatorType.DIV:
                                r_oper = tmp_stack.Pop();
                                l_oper = tmp_stack.Pop();

                                // With a zero divisor, double division yields an infinity, or NaN
                                // for 0/0, and that value is pushed like any other result.
                                if (Operand.IsNumber(r_oper.Value) && Operand.IsNumber(l_oper.Value))
                                    tmp_stack.Push(new Operand(OperandType.NUMBER, double.Parse(l_oper.Value.ToString()) / double.Parse(r_oper.Value.ToString())));
                                else
                                    throw new Exception("除运算的两个操作数必须均为数字");

                                break;
                            case OperatorType.MOD:
                                r_oper = tmp_stack.Pop();
                                l_oper = tmp_stack.Pop();

                                // % on doubles keeps the sign of l_oper: -7 % 3 gives -1, and 7 %
                                // -3 gives 1.
                                if (Operand.IsNumber(r_oper.Value) && Operand.IsNumber(l_oper.Value))
                                    tmp_stack.Push(new Operand(OperandType.NUMBER, double.Parse(l_oper.Value.ToString()) % double.Parse(r_oper.Value.ToString())));
                                else
                                    throw new Exception("余运算的两个操作数必须均为数字");

                                break;
                            case OperatorType.ADD:
                                r_oper = tmp_stack.Pop();
                                l_oper = tmp_stack.Pop();

                                if (Operand.IsNumber(r_oper.Value) && Operand.IsNumber(l_oper.Value))
                                    tmp_stack.Push(new Operand(OperandType.NUMBER, double.Parse(l_oper.Value.ToString()) + double.Parse(r_oper.Value.ToString())));
                                else
                                    throw new Exception("加运算的两个操作数必须均为数字");

                                break;
                            case OperatorType.SUB:
                                r_oper = tmp_stack.Pop();
                                l_oper = tmp_stack.Pop();

                                if (Operand.IsNumber(r_oper.Value) && Operand.IsNumber(l_oper.Value))
                                    tmp_stack.Push(new Operand(OperandType.NUMBER, double.Parse(l_oper.Value.ToString()) - double.Parse(r_oper.Value.ToString())));
                                else
                                    throw new Exception("减运算的两个操作数必须均为数字");

                                break;
                            case OperatorType.TAN:

                                r_oper = tmp_stack.Pop();

                                // Trigonometric cases pass the argument straight to System.Math,
                                // which works in radians.
                                if (Operand.IsNumber(r_oper.Value))
                                    tmp_stack.Push(new Operand(OperandType.NUMBER, System.Math.Tan(double.Parse(r_oper.Value.ToString()))));
                                else
                                    throw new Exception("正切运算的1个操作数必须均为弧度数字");

                                break;
                            case OperatorType.EXP:

                                r_oper = tmp_stack.Pop();

                                if (Operand.IsNumber(r_oper.Value))
                                    tmp_stack.Push(new Operand(OperandType.NUMBER, System.Math.Exp(double.Parse(r_oper.Value.ToString()))));
                                else
                                    throw new Exception("指数函数运算的1个操作数必须均为数字");

                                break;
                            case OperatorType.SQRT:

                                r_oper = tmp_stack.Pop();

                                if (Operand.IsNumber(r_oper.Value))
                                {
                                    // A negative argument throws instead of yielding NaN; 0 is
                                    // allowed and gives 0.
                                    double dl_val = double.Parse(r_oper.Value.ToString());
                                    if (dl_val >= 0)
                                        tmp_stack.Push(new Operand(OperandType.NUMBER, System.Math.Sqrt(dl_val)));
                                    else
                                        throw new Exception("公式错误");
                                }
                                else
                                    throw new Exception("平方根函数运算的1个操作数必须均为数字");

                                break;
                            case OperatorType.LOG:

                                r_oper = tmp_stack.Pop();

                                if (Operand.IsNumber(r_oper.Value))
                                {
                                    // LOG is base 10 and needs a strictly positive argument: 100
                                    // gives 2, while 0 throws.
                                    double dl_val = double.Parse(r_oper.Value.ToString());
                                    if (dl_val > 0)
                                        tmp_stack.Push(new Operand(OperandType.NUMBER, System.Math.Log10(dl_val)));
                                    else
                                        throw new Exception("公式错误");
                                }
                                else
                                    throw new Exception("对数函数运算的1个操作数必须均为数字");

                                break;
                            case OperatorType.LOG2:

                                r_oper = tmp_stack.Pop();

                                if (Operand.IsNumber(r_oper.Value))
                                {
                                    // Base 2 through Math.Log(x, 2): 8 gives 3, and zero or a
                                    // negative argument throws, as for LOG.
                                    if (double.Parse(r_oper.Value.ToString()) > 0)
                                        tmp_stack.Push(new Operand(OperandType.NUMBER, System.Math.Log(double.Parse(r_oper.Value.ToString()), 2)));
                                    else
                                        throw new Exception("公式错误");
                                }
                                else
                                    throw new Exception("对数函数运算的1个操作数必须均为数字");

                                break;
                            case OperatorType.LN:

                                r_oper = tmp_stack.Pop();

                                if (Operand.IsNumber(r_oper.Value))
                                {
                                    // Natural logarithm with the same positive-only rule: 1 gives
                                    // 0.
                                    if (double.Parse(r_oper.Value.ToString()) > 0)
                                        tmp_stack.Push(new Operand(OperandType.NUMBER, System.Math.Log(double.Parse(r_oper.Value.ToString()))));
                                    else
                                        throw new Exception("公式错误");
                                }
                                else
                                    throw new Exception("自然对数函数运算的1个操作数必须均为数字");

                                break;
                            case OperatorType.INT:

                                r_oper = tmp_stack.Pop();

                                // INT truncates toward zero, while FLOOR and CEIL round down and
                                // up: for -2.7 the three give -2, -3 and -2.
                                if (Operand.IsNumber(r_oper.Value))
                                    tmp_stack.Push(new Operand(OperandType.NUMBER, System.Math.Truncate(double.Parse(r_oper.Value.ToString()))));
                                else
                                    throw new Exception("取整函数运算的1个操作数必须均为数字");

                                break;
                            case OperatorType.FLOOR:

                                r_oper = tmp_stack.Pop();

                                if (Operand.IsNumber(r_oper.Value))
                                    tmp_stack.Push(new Operand(OperandType.NUMBER, System.Math.Floor(double.Parse(r_oper.Value.ToString()))));
                                else
                                    throw new Exception("取整函数运算的1个操作数必须均为数字");

                                break;
                            case OperatorType.CEIL:

                                r_oper = tmp_stack.Pop();

                                if (Operand.IsNumber(r_oper.Value))
                                    tmp_stack.Push(new Operand(OperandType.NUMBER, System.Math.Ceiling(double.Parse(r_oper.Value.ToString()))));
                                else
                                    throw new Exception("取整函数运算的1个操作数必须均为数字");

                                break;
                            case OperatorType.ABS:

                                r_oper = tmp_stack.Pop();

                                if (Operand.IsNumber(r_oper.Value))
                                    tmp_stack.Push(new Operand(OperandType.NUMBER, System.Math.Abs(double.Parse(r_oper.Value.ToString()))));
                                else
                                    throw new Exception("绝对值函数运算的1个操作数必须均为数字");

                                break;
                            case OperatorType.SIGN:

                                r_oper = tmp_stack.Pop();

                                // Math.Sign returns an int of -1, 0 or 1, which becomes the new
                                // operand's value; -5 gives -1.
                                if (Operand.IsNumber(r_oper.Value))
                                    tmp_stack.Push(new Operand(OperandType.NUMBER, System.Math.Sign(double.Parse(r_oper.Value.ToString()))));
                                else
                                    throw new Exception("符号函数运算的1个操作数必须均为数字");

                                break;
                            case OperatorType.SIN:

                                r_oper = tmp_stack.Pop();

                                if (Operand.IsNumber(r_oper.Value))
                                    tmp_stack.Push(new Operand(OperandType.NUMBER, System.Math.Sin(double.Parse(r_oper.Value.ToString()))));
                                else
                                    throw new Exception("正弦运算的1个操作数必须均为弧度数字");

                                break;
                            case OperatorType.COS:

                                r_oper = tmp_stack.Pop();

                                if (Operand.IsNumber(r_oper.Value))
                                    tmp_stack.Push(new Operand(OperandType.NUMBER, System.Math.Cos(double.Parse(r_oper.Value.ToString()))));
                                else
                                    throw new Exception("余弦运算的1个操作数必须均为弧度数字");

                                break;
                            case OperatorType.SEC:

                                r_oper = tmp_stack.Pop();

                                // SEC, CSC and COT are computed as 1 divided by cos, sin or tan,
                                // so a zero denominator yields an infinity rather than an
                                // exception: CSC of 0 is 1 / 0.0, positive infinity.
                                if (Operand.IsNumber(r_oper.Value))
                                    tmp_stack.Push(new Operand(OperandType.NUMBER, 1 / System.Math.Cos(double.Parse(r_oper.Value.ToString()))));
                                else
                                    throw new Exception("正割运算的1个操作数必须均为角度数字");

                                break;
                            case OperatorType.CSC:

                                r_oper = tmp_stack.Pop();

                                if (Operand.IsNumber(r_oper.Value))
                                    tmp_stack.Push(new Operand(OperandType.NUMBER, 1 / System.Math.Sin(double.Parse(r_oper.Value.ToString()))));
                                else
                                    throw new Exception("余割运算的1个操作数必须均为角度数字");

                                break;
                            case OperatorType.COT:

                                r_oper = tmp_stack.Pop();

                                if (Operand.IsNumber(r_oper.Value))
                                    tmp_stack.Push(new Operand(OperandType.NUMBER, 1 / System.Math.Tan(double.Parse(r_oper.Value.ToString()))));
                                else
                                    throw new Exception("余切运算的1个操作数必须均为角度数字");

                                break;
                            case OperatorType.ASIN:

                                r_oper = tmp_stack.Pop();

                                if (Operand.IsNumber(r_oper.Value))
                                {
                                    double dl_val = double.Parse(r_oper.Value.ToString());
                                    // An argument outside [-1, 1] throws instead of giving NaN;
                                    // the result is in radians, from -π/2 to π/2.
                                    if (dl_val >= -1 && dl_val <= 1)
                                        tmp_stack.Push(new Operand(OperandType.NUMBER, System.Math.Asin(dl_val)));
                                    else
                                        throw new Exception("公式错误");
                                }
                                else
                                    throw new Exception("反正弦运算的1个操作数必须均为角度数字");

                                break;
                            case OperatorType.ACOS:

                                r_oper = tmp_stack.Pop();

                                if (Operand.IsNumber(r_oper.Value))
                                {
                                    double dl_val = double.Parse(r_oper.Value.ToString());
                                    // Same range check as ASIN; the results run from 0 to π.
                                    if (dl_val >= -1 && dl_val <= 1)
                                        tmp_stack.Push(new Operand(OperandType.NUMBER, System.Math.Acos(dl_val)));
                                    else
                                        throw new Exception("公式错误");
                                }
                                else
                                    throw new Exception("反余弦运算的1个操作数必须均为角度数字");

                                break;
                            case OperatorType.ATAN:

                                r_oper = tmp_stack.Pop();

                                if (Operand.IsNumber(r_oper.Value))
                                    tmp_stack.Push(new Operand(OperandType.NUMBER, System.Math.Atan(double.Parse(r_oper.Value.ToString()))));
                                else
                                    throw new Exception("反正切运算的1个操作数必须均为角度数字");

                                break;
                            case OperatorType.SINH:

                                r_oper = tmp_stack.Pop();

                                if (Operand.IsNumber(r_oper.Value))
                                    tmp_stack.Push(new Operand(OperandType.NUMBER, System.Math.Sinh(double.Parse(r_oper.Value.ToString()))));
                                else
                                    throw new Exception("双曲正弦运算的1个操作数必须均为角度数字");

                                break;
                            case OperatorType.COSH:

                                r_oper = tmp_stack.Pop();

                                if (Operand.IsNumber(r_oper.Value))
                                    tmp_stack.Push(new Operand(OperandType.NUMBER, System.Math.Cosh(double.Parse(r_oper.Value.ToString()))));
                                else
                                    throw new Exception("双曲余弦运算的1个操作数必须均为角度数字");

                                break;
                            case OperatorType.TANH:

                                r_oper = tmp_stack.Pop();

                                if (Operand.IsNumber(r_oper.Value))
                                    tmp_stack.Push(new Operand(OperandType.NUMBER, System.Math.Tanh(double.Parse(r_oper.Value.ToString()))));
                                else
                                    throw new Exception("双曲正切运算的1个操作数必须均为角度数字");

                                break;
                            default:
                                // Any type without its own case takes its one operand and pushes a
                                // NUMBER 0 in its place when that operand is numeric; a
                                // non-numeric operand is dropped with nothing pushed.
                                r_oper = tmp_stack.Pop();

                                if (Operand.IsNumber(r_oper.Value))
                                    tmp_stack.Push(new Operand(OperandType.NUMBER, 0));

                                break;
                        }
                        break;
                }
            }

            // Exactly one operand must remain. For 1 2 + one remains and its Value is returned,
            // while leftover operands, as from the sequence 1 2, give null.
            if (tmp_stack.Count == 1)
                result = tmp_stack.Pop().Value;

            return result;
        }
    }
}
