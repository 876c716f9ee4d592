/*
 * Callback receiving an option's key and value, both generically typed.
 */
namespace Burst.Options
{
    public delegate void OptionAction<TKey, TValue>(TKey key,TValue value);
}
