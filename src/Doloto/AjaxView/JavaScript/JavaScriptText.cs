using System;
using System.Text;

namespace AjaxView.JavaScript {
  /// <summary>
  /// Text handling of JavaScript sources: positions, stubs and string literals.
  /// </summary>
  public static class JavaScriptText {
    /// <summary>
    /// The offset in the text of a 1-based line and column.
    /// </summary>
    public static int Offset(string text, int line, int ch) {
      int offset = 0;
      for (int l = 1; l < line; l++) {
        offset = text.IndexOf('\n', offset) + 1;
        if (offset == 0) throw new ArgumentOutOfRangeException("line", line, "past the end of the script");
      }
      return offset + ch - 1;
    }

    /// <summary>
    /// The function's own text up to its first '{', then a body that fetches the function's code
    /// from the cluster file and runs it in the function's own scope.
    /// </summary>
    public static string Stub(string function, string clusterFile, int id) {
      // The stub keeps the name and parameters up to the first '{'; "}}" yields one closing brace.
      // "function f3() { return 3; }" becomes "function f3() { return
      // eval(__doloto("t.cluster1.js", 0)).apply(this, arguments); }".
      return String.Format("{0} return eval(__doloto({1}, {2})).apply(this, arguments); }}",
        function.Substring(0, function.IndexOf('{') + 1), Quote(clusterFile), id);
    }

    /// <summary>
    /// The text as a JavaScript string literal in double quotes.
    /// </summary>
    public static string Quote(string text) {
      var sb = new StringBuilder("\"");
      foreach (char c in text) {
        switch (c) {
          case '"': sb.Append("\\\""); break;
          case '\\': sb.Append("\\\\"); break;
          case '\n': sb.Append("\\n"); break;
          case '\r': sb.Append("\\r"); break;
          case '\t': sb.Append("\\t"); break;
          default:
            if (c < ' ' || c == '\u2028' || c == '\u2029') sb.AppendFormat("\\u{0:x4}", (int)c);
            else sb.Append(c);
            break;
        }
      }
      return sb.Append('"').ToString();
    }
  }
}
