// Plays the astronomy program's part: creates the driver from its ID and calls it late-bound, one
// step per command-line argument: Name (read or call), Name=value (set) or Name(arg,arg) (call).
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace TelescopeClient
{
    static class Program
    {
        const string DriverID = "ASCOM.MaestroTelescope.Telescope";

        static void Main(string[] args)
        {
            // Loads the driver assembly by name and finds the type whose full name is the driver
            // ID. The true argument makes a missing type throw, so Main ends before any step runs.
            Type type = Assembly.Load("ASCOM.MaestroTelescope").GetType(DriverID, true);
            object driver = Activator.CreateInstance(type);
            foreach (string step in args)
            {
                try
                {
                    // Each step runs and prints on its own, so a failing step is reported and the
                    // remaining steps still run.
                    Console.WriteLine(step + ": " + Show(Run(driver, type, step)));
                }
                catch (Exception e)
                {
                    // Reflection wraps whatever the driver throws in TargetInvocationException, so
                    // the inner exception is printed instead, which shows the driver's own
                    // exception type and message.
                    if (e is TargetInvocationException)
                        e = e.InnerException;
                    Console.WriteLine(step + ": " + e.GetType().FullName + ": " + e.Message);
                }
            }
            // Dispose is found by name and called once, after every step has run, including any
            // that failed.
            type.GetMethod("Dispose").Invoke(driver, null);
        }

        static object Run(object driver, Type type, string step)
        {
            int equals = step.IndexOf('='), paren = step.IndexOf('(');
            // A step is a set only when '=' has at least one character before it and comes before
            // any '('. So "SiteLatitude=34.5" sets a property, while "Action(a=b)" is a call
            // because its '(' comes first.
            if (equals > 0 && (paren < 0 || equals < paren))
            {
                PropertyInfo property = type.GetProperty(step.Substring(0, equals));
                property.SetValue(driver, Convert(step.Substring(equals + 1), property.PropertyType, type));
                return "set";
            }
            string name = paren > 0 ? step.Substring(0, paren) : step;
            // For "SlewToCoordinates(6.25, 30.5)" the name is "SlewToCoordinates" and the values
            // are "6.25" and " 30.5". Empty entries are dropped, so "AbortSlew()" gives no values.
            string[] values = paren > 0 ? step.Substring(paren + 1).TrimEnd(')').Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries) : new string[0];
            // A bare name is tried as a property first and is called as a method with no arguments
            // only when no property has that name. A name with parentheses is always treated as a
            // call.
            PropertyInfo read = paren < 0 ? type.GetProperty(name) : null;
            if (read != null)
                return read.GetValue(driver);
            // The first public method with this name and argument count is taken, so overloads
            // with equal counts are not told apart.
            MethodInfo method = type.GetMethods().First(m => m.Name == name && m.GetParameters().Length == values.Length);
            // Values are trimmed, which removes the space after each comma, and converted to their
            // parameter types in order.
            object[] arguments = method.GetParameters().Select((p, i) => Convert(values[i].Trim(), p.ParameterType, type)).ToArray();
            object result = method.Invoke(method.IsStatic ? null : driver, arguments);
            // Void methods print "done", since Invoke gives null for them.
            return method.ReturnType == typeof(void) ? "done" : result;
        }

        static object Convert(string value, Type target, Type driverType)
        {
            // A parameter of type Type always receives the driver's own type, whatever text the
            // step gave.
            if (target == typeof(Type))
                return driverType;
            // Enum arguments are parsed by member name, such as "guideEast", or by number.
            if (target.IsEnum)
                return Enum.Parse(target, value);
            // The invariant culture makes a point the decimal separator whatever the machine's
            // locale.
            return System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }

        static string Show(object value)
        {
            // the driver's rate collections enumerate through GetEnumerator without being IEnumerable
            MethodInfo getEnumerator = value is string ? null : value?.GetType().GetMethod("GetEnumerator", Type.EmptyTypes);
            // Strings are left out because string has its own GetEnumerator and would print one
            // character at a time. Null skips enumeration and prints as an empty string.
            if (getEnumerator != null)
            {
                var items = new ArrayList();
                // The enumerator is pulled by hand, and the collected items are joined with ", ".
                for (var e = (IEnumerator)getEnumerator.Invoke(value, null); e.MoveNext(); )
                    items.Add(e.Current);
                return string.Join(", ", items.ToArray());
            }
            return System.Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
