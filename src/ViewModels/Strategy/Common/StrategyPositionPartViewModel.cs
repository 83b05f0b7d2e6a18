/*
 * Holds a strategy's position count, with a text form that parses its input and clamps it to 1
 * through 50.
 */
namespace quant.ViewModels.Strategy.Common {
    class StrategyPositionPartViewModel : StrategyRulePartViewModel {
        private int positions;
        public int Positions {
            get {
                return positions;
            }
            set {
                positions = value;
                NotifyPropertyChanged("Positions");
            }
        }

        public string PositionString {
            get {
                return positions.ToString();
            }
            set {
                // TryParse writes straight into the field. Text that fails to parse becomes 1, and
                // the result is then clamped: "0" gives 1 and "80" gives 50. Setting Positions or
                // using the constructor does no clamping.
                if (!int.TryParse(value, out positions)) {
                    positions = 1;
                }

                if (positions < 1) {
                    positions = 1;
                }
                if (positions > 50) {
                    positions = 50;
                }
                NotifyPropertyChanged("Positions");
                NotifyPropertyChanged("PositionString");
            }
        }

        public StrategyPositionPartViewModel() : base() {
            
        }

        public StrategyPositionPartViewModel(int positions) : base() {
            this.positions = positions;
        }
    }
}
