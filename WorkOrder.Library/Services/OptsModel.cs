/*
 * Bundles form option settings keyed by FormOption with a flag for showing completion, both set
 * once by the constructor.
 */
using System.Collections.Generic;
using WorkOrder.Model;

namespace WorkOrder.Services {
    public sealed class OptsModel {
        public Dictionary<FormOption, FormOptionModel> Opts { get; }
        public bool ShowCompletion { get; }

        public OptsModel(Dictionary<FormOption, FormOptionModel> opts, bool showCompletion) {
            Opts = opts;
            ShowCompletion = showCompletion;
        }
    }
}
