/*
 * Chooses between two base graph-building paths depending on whether the first session holds a
 * parameter whose text is "Dynamic Assessment" or "Bilan Dynamique". Init scans that session's
 * input parameters and then its output parameters to set a flag. CreateGraph and GetParameters
 * each call Init before branching on the flag, so the flag reflects only the first session of the
 * latest call.
 */
using Module;
using System.Collections.Generic;
using System.Linq;
using Interface;

namespace ChartSystem
{
    public class GraphSystem_AVD : GraphSystemBase
    {
        private bool _isDynamicAssessmentType;

        public GraphSystem_AVD()
        {
        }

        private void Init(Session session)
        {
            // The flag is reset before scanning so an earlier session's result cannot carry over.
            // Each loop breaks at the first match, so outputs are scanned only when no input
            // matched.
            _isDynamicAssessmentType = false;
            List<AParameter> inputParams = session.InputValues.SessionParametersManager.ParameterManager.Parameters.Values.ToList();
            List<AParameter> outputParams = session.OutputValues.SessionParametersManager.ParameterManager.Parameters.Values.ToList();

            foreach (AParameter param in inputParams)
            {
                if (_isDynamicAssessmentType) break;
                _isDynamicAssessmentType = InterfaceManager.GetStringFromParameter(param) == "Dynamic Assessment" || InterfaceManager.GetStringFromParameter(param) == "Bilan Dynamique";
            }
            foreach (AParameter param in outputParams)
            {
                if (_isDynamicAssessmentType) break;
                _isDynamicAssessmentType = InterfaceManager.GetStringFromParameter(param) == "Dynamic Assessment" || InterfaceManager.GetStringFromParameter(param) == "Bilan Dynamique";
            }
        }

        public override void CreateGraph(List<Session> sessions, List<string> selectedCustomParameters, List<string> realsParameters, AModule.GraphType graphType, List<stringLocalized> localizedStrings)
        {
            // With no sessions nothing is drawn, and the flag keeps its previous value.
            if (sessions == null || sessions.Count == 0) return;
            Init(sessions[0]);
            if (_isDynamicAssessmentType)
            {
                // Dynamic-assessment sessions use the overload that also receives the real
                // parameter names. The other path ignores realsParameters.
                base.CreateGraph(sessions, selectedCustomParameters, realsParameters, graphType, localizedStrings);
            }
            else
            {
                base.CreateGraph(sessions, selectedCustomParameters, graphType, localizedStrings);
            }
        }
        
        public override List<stringLocalized> GetParameters(List<Session> selectedSessions = null, ParameterType selectedParameterType = ParameterType.FINALS)
        {
            // The type is stored before the empty check, so it is kept even when an empty list is
            // returned.
            parameterType = selectedParameterType;

            if (selectedSessions == null || selectedSessions.Count == 0) return new List<stringLocalized>();
            Init(selectedSessions[0]);
            if (_isDynamicAssessmentType)
            {
                // FINALS is forced here whatever selectedParameterType was, although the field
                // above keeps the selected type.
                return base.GetParameters(selectedSessions, ParameterType.FINALS);
            }
            else
            {
                return base.GetCommonsParameters(selectedSessions);
            }
        }
    }
}
