// Stand-in for the app's backend and sign-in service: the small part of the OData filter language
// the client's search requests use (customer search, service-request search): eq ne gt ge lt le,
// and/or/not, parentheses, search.in(field, 'a,b'[, ',']), Collection/any(x: ...), x/Name paths,
// and 'text', true, false, null, number and date literals. An external reference object
// {SystemName, identifier} compares as the text "SystemName=identifier".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;

namespace Fenmetor.BribeTec.StubServer
{
    public sealed class OData
    {
        private sealed class Scope
        {
            public JsonObject Document;
            public Dictionary<string, JsonNode> Variables = new Dictionary<string, JsonNode>(StringComparer.OrdinalIgnoreCase);
        }

        private readonly List<string> _tokens;
        private int _at;
        private readonly Func<Scope, bool> _predicate;

        private OData(string filter)
        {
            _tokens = Tokenize(filter);
            _predicate = _tokens.Count == 0 ? _ => true : ParseOr();
            if (_at < _tokens.Count) throw R.Bad($"Unexpected '{_tokens[_at]}' in filter");
        }

        /// <summary>The filter as a predicate over documents; an empty filter keeps everything. A filter it cannot read is a 400.</summary>
        public static Func<JsonObject, bool> Compile(string filter)
        {
            var odata = new OData(filter ?? "");
            return document => odata._predicate(new Scope { Document = document });
        }

        private static List<string> Tokenize(string s)
        {
            var tokens = new List<string>();
            for (var i = 0; i < s.Length;)
            {
                var c = s[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if ("(),:/".IndexOf(c) >= 0) { tokens.Add(c.ToString()); i++; continue; }
                var start = i;
                if (c == '\'')
                {
                    var text = new StringBuilder("'");
                    for (i++; i < s.Length; i++)
                    {
                        if (s[i] == '\'' && i + 1 < s.Length && s[i + 1] == '\'') { text.Append('\''); i++; }
                        else if (s[i] == '\'') break;
                        else text.Append(s[i]);
                    }

                    tokens.Add(text.ToString());
                    i++;
                    continue;
                }

                if (char.IsDigit(c) || c == '-') while (i < s.Length && (char.IsLetterOrDigit(s[i]) || ":.+-".IndexOf(s[i]) >= 0)) i++;
                else if (char.IsLetter(c) || c == '_' || c == '@') while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '.' || s[i] == '@')) i++;
                else throw R.Bad($"Unexpected '{c}' in filter");
                tokens.Add(s.Substring(start, i - start));
            }

            return tokens;
        }

        private string Peek => _at < _tokens.Count ? _tokens[_at] : null;

        private bool Accept(string token)
        {
            if (!string.Equals(Peek, token, StringComparison.OrdinalIgnoreCase)) return false;
            _at++;
            return true;
        }

        private void Expect(string token)
        {
            if (!Accept(token)) throw R.Bad($"Expected '{token}' in filter");
        }

        private Func<Scope, bool> ParseOr()
        {
            var left = ParseAnd();
            while (Accept("or")) { var l = left; var r = ParseAnd(); left = s => l(s) || r(s); }
            return left;
        }

        private Func<Scope, bool> ParseAnd()
        {
            var left = ParseUnary();
            while (Accept("and")) { var l = left; var r = ParseUnary(); left = s => l(s) && r(s); }
            return left;
        }

        private Func<Scope, bool> ParseUnary()
        {
            if (Accept("not")) { var inner = ParseUnary(); return s => !inner(s); }
            if (Accept("(")) { var inner = ParseOr(); Expect(")"); return inner; }
            if (Accept("search.in"))
            {
                Expect("(");
                var operand = ParseOperand();
                Expect(",");
                var list = Literal(Next());
                var separators = ",";
                if (Accept(",")) separators = J.Str(Literal(Next()));
                Expect(")");
                var values = (J.Str(list) ?? "").Split(separators.ToCharArray()).Select(v => v.Trim()).ToList();
                // Values match without regard to case, and when no third argument is given the
                // list is split on commas only; in Azure Cognitive Search, search.in matches
                // exactly and splits on whitespace and commas by default.
                return s => values.Contains(AsText(operand(s)), StringComparer.OrdinalIgnoreCase);
            }

            var left = ParseOperand(out var path);
            if (path != null && Accept("/"))
            {
                var kind = Next();
                if (!kind.Equals("any", StringComparison.OrdinalIgnoreCase) && !kind.Equals("all", StringComparison.OrdinalIgnoreCase)) throw R.Bad($"Unsupported '{kind}' in filter");
                Expect("(");
                var variable = Next();
                Expect(":");
                var body = ParseOr();
                Expect(")");
                var all = kind.Equals("all", StringComparison.OrdinalIgnoreCase);
                return s =>
                {
                    var items = (left(s) as JsonArray)?.ToList() ?? new List<JsonNode>();
                    bool Test(JsonNode item)
                    {
                        var inner = new Scope { Document = s.Document, Variables = new Dictionary<string, JsonNode>(s.Variables, StringComparer.OrdinalIgnoreCase) { [variable] = item } };
                        return body(inner);
                    }
                    return all ? items.All(Test) : items.Any(Test);
                };
            }

            var op = Next()?.ToLowerInvariant();
            var right = ParseOperand();
            // These operators differ from standard OData in two ways. Text is compared without
            // regard to case, so 'Smith' eq 'smith' is true. Any two values that both parse as
            // numbers are compared as numbers, whatever their JSON types, so '10' eq 10 is true.
            // Standard OData compares strings case-sensitively and does not treat a string and a
            // number as equal.
            return op switch
            {
                "eq" => s => Compare(left(s), right(s)) == 0,
                "ne" => s => Compare(left(s), right(s)) != 0,
                "gt" => s => Order(left(s), right(s)) is int c && c > 0,
                "ge" => s => Order(left(s), right(s)) is int c && c >= 0,
                "lt" => s => Order(left(s), right(s)) is int c && c < 0,
                "le" => s => Order(left(s), right(s)) is int c && c <= 0,
                _ => throw R.Bad($"Unsupported operator '{op}' in filter")
            };
        }

        private string Next() => _at < _tokens.Count ? _tokens[_at++] : throw R.Bad("The filter ends too early");

        private Func<Scope, JsonNode> ParseOperand() => ParseOperand(out _);

        /// <summary>A literal, or a path: a variable or document field, then "/Property" steps.</summary>
        private Func<Scope, JsonNode> ParseOperand(out string path)
        {
            var token = Next();
            path = null;
            if (token.StartsWith("'", StringComparison.Ordinal) || char.IsDigit(token[0]) || token[0] == '-' || token is "true" or "false" or "null")
            {
                var literal = Literal(token);
                return _ => literal;
            }

            var steps = new List<string> { token };
            while (Peek == "/" && _at + 1 < _tokens.Count && _tokens[_at + 1] is string n && !n.Equals("any", StringComparison.OrdinalIgnoreCase) && !n.Equals("all", StringComparison.OrdinalIgnoreCase))
            {
                _at++;
                steps.Add(Next());
            }

            path = string.Join("/", steps);
            return s =>
            {
                JsonNode node = s.Variables.TryGetValue(steps[0], out var bound) ? bound : s.Document.Get(steps[0]);
                foreach (var step in steps.Skip(1)) node = (node as JsonObject).Get(step);
                return node;
            };
        }

        private static JsonNode Literal(string token)
        {
            if (token.StartsWith("'", StringComparison.Ordinal)) return token.Substring(1);
            if (token == "true") return true;
            if (token == "false") return false;
            if (token == "null") return null;
            return token;
        }

        private static string AsText(JsonNode node)
        {
            if (node is JsonObject o && o.Has("SystemName")) return o.Str("SystemName") + "=" + o.Str("identifier");
            return J.Str(node);
        }

        private static int Compare(JsonNode a, JsonNode b)
        {
            if (J.IsNull(a) || J.IsNull(b)) return J.IsNull(a) && J.IsNull(b) ? 0 : 1;
            return Order(a, b) ?? 1;
        }

        /// <summary>Dates, then numbers, then text without case; null when either side is missing.</summary>
        private static int? Order(JsonNode a, JsonNode b)
        {
            string x = AsText(a), y = AsText(b);
            if (x == null || y == null) return null;
            if (decimal.TryParse(x, NumberStyles.Float, CultureInfo.InvariantCulture, out var m) && decimal.TryParse(y, NumberStyles.Float, CultureInfo.InvariantCulture, out var n)) return m.CompareTo(n);
            if (x.Length >= 10 && y.Length >= 10 && J.Date(x) is DateTime d && J.Date(y) is DateTime e) return d.CompareTo(e);
            return string.Compare(x, y, StringComparison.OrdinalIgnoreCase);
        }
    }
}
