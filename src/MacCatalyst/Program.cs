/*
 * Process entry point, starting UIKit with AppDelegate as the application delegate class.
 */
using UIKit;
namespace DeathNotice;

public class Program {
  private static readonly Type SceneDelegateType = typeof(SceneDelegate);

  static void Main(string[] args) => UIApplication.Main(args, null, typeof(AppDelegate));
}
