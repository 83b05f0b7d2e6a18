/*
 * Nine numbered states, with zero as NULL, split into AUTO and STORE groups of pending, auditing,
 * rejected and audited.
 */
using System.Windows;

namespace quant.Models
{
    enum IndicatorState
    {
        NULL = 0,
        AUTO_PENDING = 1,
        AUTO_AUDITTING = 2,
        AUTO_REJECTED = 3,
        AUTO_AUDITED = 4,
        STORE_PENDING = 5,
        STORE_AUDITTING = 6,
        STORE_REJECTED = 7,
        STORE_AUDITED = 8
    }
}
