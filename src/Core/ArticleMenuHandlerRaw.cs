/*
 * Callback for a service's article menu, given as raw lines, or for an error.
 */
namespace Ixrodor.Providers {
    using System;

    public delegate void ArticleMenuHandlerRaw(string[] lines, Exception error);
}
