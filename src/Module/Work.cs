/*
 * Delegate for a parameterless unit of work with no result.
 */
namespace Module
{
    public delegate void Work();
}
