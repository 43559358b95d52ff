/*
 * Declares an internal class with no fields, methods or constructors.
 */
using log4net;
using Toolbox.Utils;
using SybeTix;

namespace ralvaTra.Signum.ViewModels.Logics
{
    class FENVEZAPlayer
    {
    }
}
