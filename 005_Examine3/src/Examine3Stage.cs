/*
 * Specialises Stage for Examine3 and leaves construction, copying and XML to the base class. It
 * also supplies Examine3Stage versions of the two sentinel stages.
 */
using LORRAVIA;

namespace Examine3 {
	public class Examine3Stage : Stage {

		public Examine3Stage(string name) : base(name) { }
		public Examine3Stage(string uid, string name) : base(uid, name) { }
		public Examine3Stage(Stage s, Examine3Project newProject = null) : base(s) { }

		public override void copyFrom(Stage s) {
			base.copyFrom(s);
		}

		public override void fromXML(XObjectElement xStage, XDocumentWithMetadata xDoc) {
			base.fromXML(xStage, xDoc);
		}

		public override XObjectElement toXML(XObjectElement xStage, XDocumentWithMetadata xDoc) {
			base.toXML(xStage, xDoc);
			return xStage;
		}

		private static Stage _before_first = null;
		private static Stage _after_last = null;
		/// <summary>
		/// Built on first read by copying the base Stage.BEFORE_FIRST, then the same instance is
		/// reused; AFTER_LAST below works the same way. The new modifier hides the base property,
		/// so the static type used at the call decides which sentinel is returned.
		/// </summary>
		public static new Stage BEFORE_FIRST {
			get {
				if(_before_first == null) {
					_before_first = new Examine3Stage(Stage.BEFORE_FIRST, null);
				}
				return _before_first;
			}
		}
		public static new Stage AFTER_LAST {
			get {
				if(_after_last == null) {
					_after_last = new Examine3Stage(Stage.AFTER_LAST, null);
				}
				return _after_last;
			}
		}
	}
}
