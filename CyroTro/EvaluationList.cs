/*
 * One page of evaluations with a total count and next and previous page strings.
 */
using System.Collections.Generic;

namespace CyroTro
{
    public class EvaluationList
    {
        public int count { get; set; }
        public string next { get; set; }
        public string previous { get; set; }
        public List<Evaluation> results { get; set; }
    }
}
