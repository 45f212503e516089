/*
 * Callback that receives a provider's boards, or the error that stopped the listing.
 */
namespace Ixrodor.Providers {
    using System;

    public delegate void BoardMenuHandler(BoardInfo[] boards, Exception error);
}
