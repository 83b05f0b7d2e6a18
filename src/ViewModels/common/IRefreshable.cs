/*
 * Contract for a refresh call; the id and force flag both default.
 */
using System;

namespace quant.ViewModels.common
{
    interface IRefreshable
    {
        void RefreshById(string id = null, Boolean isForced = false);
    }
}
