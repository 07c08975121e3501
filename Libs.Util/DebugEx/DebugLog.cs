/*
 * Declares DebugLog as an empty class, alongside aliases for reflection and regular-expression
 * types.
 */
using System;
using System.Reflection;

using Type = System.Type;
using Regex = System.Text.RegularExpressions.Regex;

using BindingFlags = System.Reflection.BindingFlags;
using FieldInfo = System.Reflection.FieldInfo;
using MethodBase = System.Reflection.MethodBase;

namespace Libs.Util.DebugEx
{
    public class DebugLog
    {
    }
}
