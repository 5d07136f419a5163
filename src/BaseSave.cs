using System.Xml.Serialization;

/// <summary>
/// A part of the player's save file. XmlSerializer writes the part's own public fields; the game
/// reads and changes them through the part's controller, which marks the part for writing.
/// </summary>
public class BaseSave<TSave, TController>
	where TSave : BaseSave<TSave, TController>
	where TController : BaseSave<TSave, TController>.BaseController, new() {

	public class BaseController {
		protected internal TSave _save;

		/// <summary>
		/// Set by the controller whenever it changes the save; PlayerInfo writes the file when any
		/// part has it set.
		/// </summary>
		public bool flush { get; set; }

		public BaseController() {
		}

		/// <summary>
		/// Returns whether the part changed since the last call, and clears the mark.
		/// </summary>
		public bool CheckFlush() {
			bool result = flush;
			flush = false;
			return result;
		}
	}

	TController _controller;

	[XmlIgnore]
	public TController controller {
		get {
			if (_controller == null) {
				_controller = new TController();
				_controller._save = (TSave)this;
			}
			return _controller;
		}
	}
}
