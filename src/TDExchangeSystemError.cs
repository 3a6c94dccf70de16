/*
 * Implements ITDExchangeSystem by refusing every operation: CanChanged, Begin, Next and Working
 * all return false. TDExchangeSystemSave attaches an instance as the Tag of error items.
 */
using TDDrawUser;

namespace TDFileProtected {
	public class TDExchangeSystemError: ITDExchangeSystem {
		/*\
		|*|  PUBLIC	Property
		\*/
		public TDExchangeUpdate Message { get; set; }
		/*\
		|*|  CONSTRUCTEUR
		\*/
		public TDExchangeSystemError() {
			return;
		}
		/*\
		|*|  INTERFACE	Method
		\*/
		public bool CanChanged(string Path) {
			return false;
		}
		public bool Begin(bool CombineDirectory, bool OverrideFile, bool MaxFreeSize, TDExchangeItem Item) {
			return false;
		}
		public bool Next() {
			return false;
		}
		public bool Working() {
			return false;
		}
	}
}
