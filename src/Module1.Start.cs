internal partial class Module1
{
  /// <summary>
  /// The module start: runs the first time the library touches Module1.
  /// </summary>
  static unsafe Module1() {
    CrtImplementationDetails.LanguageSupport t = default;
    CreateLanguageSupport(&t);
    try {
      Initialize(&t);
    }
    finally {
      DestroyLanguageSupport(&t);
    }
  }
}
