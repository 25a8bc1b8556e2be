/*
 * Converts expression stacks to and from separator-joined strings, and scans formula text for
 * balanced marks and for the first operator or function name. StackToString and StringToStack are
 * not inverses: one writes the Value of Operand and Operator nodes, the other pushes raw string
 * tokens. IsMatching and FindOperator share one quoting rule: a double quote, single quote or #
 * opens a span, and the same character closes it. FindOperator skips everything inside such a
 * span, while IsMatching only requires every mark to be closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrileLix.Math.Common.DataModels;
namespace BrileLix.Math.Common.Utility
{
    public class FormulaUtil
    {

        /// <summary>
        /// Enumerating a Stack yields the top first, so nodes come out newest first, each followed
        /// by separator, which leaves a trailing separator. Pushing Operand 1, Operand 2 and
        /// Operator + with separator " " gives "+ 2 1 ". Nodes of any other type add nothing.
        /// </summary>
        public static string StackToString(Stack<object> stackExpression, string separator)
        {
            string expressionString = string.Empty;
            foreach (object node in stackExpression)
            {
                if (node is Operand)
                {
                    expressionString += ((Operand)node).Value + separator;
                }
                if (node is Operator)
                {
                    expressionString += ((Operator)node).Value + separator;
                }
            }
            return expressionString;
        }

        /// <summary>
        /// Splits a string into a stack, and pushing reverses the order, so the last token is on
        /// top; tokens stay strings, not Operand or Operator.
        /// </summary>
        public static Stack<object> StringToStack(string stringExpression, string separator)
        {
            Stack<object> stackExpression = new Stack<object>();
            // Empty tokens are kept: "a b " split on " " gives a, b and an empty string, and the
            // empty string ends up on top.
            string[] tokens = stringExpression.Split(separator);
            foreach (string token in tokens)
                stackExpression.Push(token);
            return stackExpression;
        }

        /// <summary>
        /// 判断表达式中括号，双引号，单引号是否匹配
        /// </summary>
        /// <param name="exp"></param>
        public static bool IsMatching(string exp)
        {
            // Holds the marks that are currently open; Remove drops one matching entry, so
            // repeated "(" are counted. Example: "'(')" adds ', adds (, removes ', and then ")"
            // removes (, giving true. An empty string is also true.
            List<char> letStack = new List<char>();
            for (int i = 0; i < exp.Length; i++)
            {
                string chr = exp.Substring(i, 1);
                if ("\"'#".Contains(chr))
                {
                    if (letStack.Contains(Convert.ToChar(chr)))
                        letStack.Remove(Convert.ToChar(chr));
                    else
                        letStack.Add(Convert.ToChar(chr));
                }
                else if ("()".Contains(chr))
                {
                    if (chr == "(")
                        letStack.Add(Convert.ToChar(chr));
                    else if (chr == ")")
                    {
                        // A ")" closes any open "(", even across an open quote. A ")" with none
                        // open fails at once, so "a)(" returns false at index 1.
                        if (letStack.Contains(Convert.ToChar("(")))
                            letStack.Remove(Convert.ToChar("("));
                        else
                            return false;
                    }
                }
            }

            // True only when every "(" was closed and each quote mark occurred an even number of
            // times; "(a" ends with ( still open and gives false.
            if (letStack.Count == 0)
                return true;
            return false;
        }

        /// <summary>
        ///  函数/运算符查找函数
        /// </summary>
        /// <param name="exp">待查找包含运算符的字符串</param>
        /// <param name="findOpt">当findOpt不为NULL,则忽略运算符集合，直接对特定的运算符进行查找操作</param>
        /// <returns>返回该特定字符所在位置</returns>
        public static int FindOperator(String exp, string findOpt)
        {
            // These candidates are tried when findOpt is empty, and an entry matches when its full
            // text starts at position i. Only whether some entry matches counts, since i is
            // returned rather than the entry. A letter alone never matches: "e" counts only as the
            // start of "exp".
            List<string> operatorFuncs = new List<string>() { "(", "tan", "sin", "cos", "sqrt", "exp", "log", "ln", "int", "ceil", "floor", "abs", "sign", ")", "sinh", "cosh", "tanh", "asin", "acos", "csc", "sec", "cot", "atan", "!", "^", "*", "/", "%", "+", "-", "<", ">", "=", "&", "|", ",", "@" };

            // Holds the quote marks that are open; while it is non-empty, characters are skipped.
            // So FindOperator("'a+b'+c", null) returns 5.
            string chStack = "";
            for (int i = 0; i < exp.Length; i++)
            {
                string chr = exp.Substring(i, 1);
                if ("\"'#".Contains(chr))
                {
                    if (chStack.Contains(chr))
                        chStack = chStack.Remove(chStack.IndexOf(chr), 1);
                    else
                        chStack = chStack + chr;
                }

                if (chStack == "")
                {
                    // A null or empty findOpt means "search the whole operator list".
                    if (!string.IsNullOrEmpty(findOpt))
                    {
                        // findOpt is compared with a single character, so only a one-character
                        // findOpt can match.
                        if (findOpt == chr)
                            return i;
                    }
                    else
                    {
                        var func = operatorFuncs.FirstOrDefault(x =>
                        {
                            if (x[0].ToString().Equals(chr))
                            {
                                // The length check keeps Substring inside exp, so "si" at the end
                                // of exp does not match "sin".
                                if (x.Length + i <= exp.Length && x.Equals(exp.Substring(i, x.Length)))
                                {
                                    return true;
                                }
                            }
                            return false;
                        });
                        if (!string.IsNullOrEmpty(func))
                        {
                            return i;
                        }
                    }
                }
            }

            // Returns -1 when no match lies outside quotes, which includes an empty exp.
            return -1;
        }
    }
}
