/*
 * Delegate for work that returns a sequence of Asyncable steps.
 */
using System.Collections.Generic;

namespace Module
{
    public delegate IEnumerable<Asyncable> WorkAsync();
}
