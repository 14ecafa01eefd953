using System;
using System.ComponentModel;
using System.Reflection;
using System.Threading.Tasks;

namespace Galladex.Utilities
{
    public static class Extensions
    {
        /// <summary>
        /// Runs the task without awaiting it and hands any exception it throws to <paramref name="onException"/>
        /// </summary>
        public static async Task SafeFireAndForget(this Task task, Action<Exception> onException)
        {
            try
            {
                // ConfigureAwait(false) means onException may run on a pool thread, not the
                // caller's context, so it must not assume the UI thread.
                await task.ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // With a null handler the exception is swallowed. Cancellation exceptions are
                // caught here as well.
                onException?.Invoke(ex);
            }
        }

        /// <summary>
        /// Returns the <see cref="DescriptionAttribute"/> text of an enum value, else its name
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            string name = value.ToString();
            // An undefined or combined flags value gives text that names no field, so GetField
            // returns null and that text is returned.
            FieldInfo? field = value.GetType().GetField(name);
            return field?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? name;
        }

        /// <summary>
        /// Returns the enum value whose description (or name) is <paramref name="description"/>
        /// </summary>
        /// <exception cref="ArgumentException">No member of <typeparamref name="T"/> has that description</exception>
        public static T GetEnumValueFromDescription<T>(this string description) where T : struct, Enum
        {
            foreach (T value in Enum.GetValues<T>())
            {
                // Exact, case-sensitive match. When descriptions repeat, the first member in value
                // order wins. A member without a description matches by its name.
                if (value.GetDescription() == description)
                    return value;
            }
            throw new ArgumentException($"{description} is not a description of {typeof(T).Name}", nameof(description));
        }
    }

    /// <summary>
    /// Random.Shared may be called from several threads. A max below min throws, and a max equal to
    /// min returns min.
    /// </summary>
    public static class RandomGenerator
    {
        /// <summary>
        /// Returns a random number from <paramref name="min"/> (inclusive) to <paramref name="max"/> (exclusive)
        /// </summary>
        public static int Get(int min, int max) => Random.Shared.Next(min, max);
    }

    /// <summary>
    /// Display name of a field, for enum members shown to a user
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class DisplayNameAttribute : Attribute
    {
        /// <summary>
        /// Inside Galladex.Utilities this type wins over
        /// System.ComponentModel.DisplayNameAttribute. Files importing both namespaces must qualify
        /// it.
        /// </summary>
        public DisplayNameAttribute(string displayName)
        {
            DisplayName = displayName;
        }

        public string DisplayName { get; }
    }
}
