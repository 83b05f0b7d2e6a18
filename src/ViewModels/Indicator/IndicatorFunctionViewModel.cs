/*
 * Read-only display wrapper around one function model that puts fallback text in place of a null
 * or empty name or description.
 */
using quant.Models;
using System;

namespace quant.ViewModels.Indicator
{
    /// <summary>
    /// Does not derive from ViewModelBase, so it raises no change notifications; the values are
    /// read once per binding.
    /// </summary>
    class IndicatorFunctionViewModel
    {
        private IndicatorFunction func;

        public string FunctionName
        {
            get
            {
                return func.FunctionName;
            }
        }
        public string Name
        {
            get
            {
                if (!string.IsNullOrEmpty(func.Name))
                {
                    return func.Name;
                }
                return "";
            }
        }
        public string Description
        {
            get
            {
                if (!string.IsNullOrEmpty(func.Description))
                {
                    return func.Description;
                }
                // Null and empty descriptions both show this placeholder.
                return "暂无简介";
            }
        }

        public IndicatorFunction Function
        {
            get { return func; }
        }

        public IndicatorFunctionViewModel(IndicatorFunction func)
        {
            // Rejecting null here lets each getter dereference func without its own guard.
            if (func == null)
            {
                throw new Exception("IndicatorFunctionViewModel construct error, func cannot be null!");
            }
            this.func = func;
        }
    }
}
