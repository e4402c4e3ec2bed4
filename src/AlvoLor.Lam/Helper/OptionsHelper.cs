namespace AlvoLor.Lam.Helper;

public static class OptionsHelper
{
    /// <summary>
    /// Supports:
    ///   --validate settings
    ///   --validate=settings
    ///   --validate (flag only)
    /// </summary>
    public static string? GetValue(string[] args, string optionName)
    {
        for (var i = 0; i < args.Length; i++)
        {
            var arg = args[i];

            // The name match ignores case, so "--VALIDATE" matches "--validate".
            if (string.Equals(arg, optionName, StringComparison.OrdinalIgnoreCase))
            {
                // next arg could be the value
                if (i + 1 < args.Length && !args[i + 1].StartsWith("-", StringComparison.Ordinal))
                    return args[i + 1];

                return null; // flag present, no value
            }

            // For "--validate=settings" the value after "=" is returned; an empty or blank value
            // such as "--validate=" gives null.
            if (arg.StartsWith(optionName + "=", StringComparison.OrdinalIgnoreCase))
            {
                var value = arg[(optionName.Length + 1)..];
                return string.IsNullOrWhiteSpace(value) ? null : value;
            }
        }

        // Null is returned both when the option is absent and when it is a bare flag, so callers
        // cannot tell those two cases apart.
        return null;
    }
}
