/*
 * Models one place suggestion and its parts: the full description, the spans of it that matched as
 * offset and length pairs, the main and secondary text with the matched spans of the main text,
 * and the terms that make it up, each with its offset.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace CyroTro
{
    /// <summary>
    /// Same shape as MainTextMatchedSubstring, but kept as a separate type for the spans of the
    /// full description.
    /// </summary>
    public class MatchedSubstring
    {
        public int length { get; set; }
        public int offset { get; set; }
    }

    public class MainTextMatchedSubstring
    {
        public int length { get; set; }
        public int offset { get; set; }
    }

    public class StructuredFormatting
    {
        public string main_text { get; set; }
        public IList<MainTextMatchedSubstring> main_text_matched_substrings { get; set; }
        public string secondary_text { get; set; }
    }

    public class Term
    {
        public int offset { get; set; }
        public string value { get; set; }
    }

    /// <summary>
    /// One place suggestion of the autocomplete search.
    /// </summary>
    public class Prediction
    {
        public string description { get; set; }
        public IList<MatchedSubstring> matched_substrings { get; set; }
        public StructuredFormatting structured_formatting { get; set; }
        public IList<Term> terms { get; set; }
    }
}
