/*
 * Four toast kinds with fixed numeric values zero through three.
 */
namespace quant.ViewModels.common
{
    public enum ToastType
    {
        LOADING = 0,
        SUCCESS = 1,
        FAIL = 2,
        TIP = 3
    }
}
