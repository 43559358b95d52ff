/*
 * Declares pager contracts. An IPager seeks pages and raises seek and render events under a name,
 * and an IPagerManager exposes the page range and a reload.
 */
using System;

using Toolbox.Utils;

namespace ralvaTra.Signum.Data;
public interface IPager
{
    event EventHandler<PagerEventArgs>? PagerSeek;

    event EventHandler<PagerEventArgs>? PageRendered;

    void PageSeek(PagerEventArgs args);

    string PagerName { get; }
}

public interface IPagerManager
{
    DateTime PageStart { get; }

    TimeSpan PageDuration { get; }

    DateTime PageEnd { get; }

    event EventHandler<PagerEventArgs> SeekToPosition;

    event EventHandler<PagerEventArgs> PageRendered;
    void Reload();
}
