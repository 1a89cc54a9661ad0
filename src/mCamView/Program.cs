 /*
  * Runs an mCamView form's message loop, handing any escaping exception's text to Log2File.
  */
 using mCamView;

namespace mCamView {

 internal static class Program {
  [System.MTAThread]
  private static void Main() {
   try {
    System.Windows.Forms.Application.Run(new mCamView());
   } catch( System.Exception e ) {
    // The exception is not rethrown, so Main still returns normally.
    mCamView.Log2File(e.ToString());
   }
  }
 }
}
