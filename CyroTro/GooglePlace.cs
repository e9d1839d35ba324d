/*
 * A list of place predictions together with the status string returned.
 */
using System.Collections.Generic;

namespace CyroTro
{
    public class GooglePlace
    {
        public IList<Prediction> predictions { get; set; }
        public string status { get; set; }
    }
}
