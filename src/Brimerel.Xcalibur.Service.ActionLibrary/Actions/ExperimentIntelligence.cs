/*
 * Answers questions about the run's experiment injection list, reached through the controller:
 * which injection is the first ad hoc one or the last wash one, which QC and MatrixBlank
 * injections an ID injection depends on, which group processing parameters apply, and whether the
 * current injection is the last. Methods that take a workflow context first pass it through
 * CheckAndCast, which logs and throws ArgumentException unless it is an
 * ExperimentWorkflowContextBase. They then use that context's CurrentInjection as an index into
 * Experiment.Injections. The logger may be null, so every log call is null-conditional.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using Brimerel.Xcalibur.Common.Models.Action;
using Brimerel.Xcalibur.Common.Models.Experiment;
using Brimerel.Xcalibur.Common.Models.Workflow;
using Brimerel.Xcalibur.Service.Contracts.DataProcess;
using Brimerel.Xcalibur.Service.Contracts.Workflow;

namespace Brimerel.Xcalibur.Service.ActionLibrary
{
    class ExperimentIntelligence
    {
        private readonly IWorkflowRunController _controller;
        private readonly ILogger _logger;

        public ExperimentIntelligence(IWorkflowRunController controller, ILogger logger)
        {
            _controller = controller;
            _logger = logger;
        }

        public IInjection GetFirstAdHocInjection()
        {
            // Scans in list order and returns null when no injection is ad hoc.
            return _controller.Experiment.Injections.FirstOrDefault(i => i.IsAdhoc);
        }

        public IInjection GetLastWashInjection()
        {
            // Picks the last injection in list order that is neither ad hoc nor of type "ID", and
            // returns null when none matches.
            return _controller.Experiment.Injections.LastOrDefault(i => !i.IsAdhoc && i.Type != "ID");
        }

        // ReSharper disable once MemberCanBePrivate.Global
        internal IList<Guid> FormDependenciesForId(Injection injection, WorkflowContextBase context, string messagePrefix)
        {
            // The cast runs before the type check, so a wrong context type throws even for a
            // genuine ID injection.
            var experimentWorkflowContext = CheckAndCast(context, injection, messagePrefix);
            if (injection.Type != "ID")
            {
                LogAndThrowArgumentException(
                    $"FormDependenciesForId: injection type is {injection.Type}, not ID");
            }

            List<Guid> listOfIds;
            // This is the index of the first "ID" injection in the experiment list, or -1 if there
            // is none, whatever the position of the injection argument.
            var firstIndex = GetFirstIndexOfType(injection.Type);
            // For example, with types [QC, MatrixBlank, Blank, ID, QC, ID] the first ID is at 3.
            // When CurrentInjection is 3, indexes 0 and 1 are collected, giving two ids. When
            // nothing matches, this branch returns an empty list, not null.
            if (experimentWorkflowContext.CurrentInjection == firstIndex)
            {
                listOfIds = new List<Guid>();
                for (int i = 0; i < firstIndex; i++)
                {
                    var previousInjection = _controller.Experiment.Injections[i];
                    if (previousInjection.Type == "QC" ||
                         previousInjection.Type == "MatrixBlank")
                    {
                        listOfIds.Add(previousInjection.Id);
                    }
                }
            }
            else
            {
                listOfIds = GetDependenciesForNonFirstId(experimentWorkflowContext);
            }

            return listOfIds;
        }
 
        /// <summary>
        /// Walks backwards from CurrentInjection - 1 and stops at the nearest earlier "ID"
        /// injection. With the list [QC, MatrixBlank, Blank, ID, QC, ID] and CurrentInjection 5,
        /// index 4 (QC) is added and index 3 stops the loop. The result is null when
        /// CurrentInjection is 0 or when nothing was collected.
        /// </summary>
        private List<Guid> GetDependenciesForNonFirstId(ExperimentWorkflowContextBase experimentWorkflowContext)
        {
            List<Guid> listOfIds = null;
            if (experimentWorkflowContext.CurrentInjection > 0)
            {
                listOfIds = new List<Guid>();
                for (var i = experimentWorkflowContext.CurrentInjection - 1; i >= 0; i--)
                {
                    if (_controller.Experiment.Injections[i].Type == "ID")
                    {
                        // Reached first Ident
                        break;
                    }

                    var injection = _controller.Experiment.Injections[i];
                    if (injection.Type == "QC" ||
                         injection.Type == "MatrixBlank")
                    {
                        listOfIds.Add(injection.Id);
                    }
                }

                // An empty result becomes null, so callers of FormDependenciesForId can get either
                // an empty list (first ID) or null (a later ID).
                if (listOfIds.Count == 0)
                {
                    listOfIds = null;
                }
            }

            return listOfIds;
        }

        /// <summary>
        /// The injection is read only to put its InjectionName into the error message, and the
        /// message prefix tells the caller's name.
        /// </summary>
        private ExperimentWorkflowContextBase CheckAndCast(WorkflowContextBase context, Injection injection, string messagePrefix)
        {
            if (!(context is ExperimentWorkflowContextBase experimentWorkflowContext))
            {
                var errorMessage = $"{messagePrefix}: Workflow context is not ExperimentWorkflowContextBase, Injection Name - {injection.InjectionName}";
                _logger?.LogError(errorMessage);
                throw new ArgumentException(errorMessage);
            }

            return experimentWorkflowContext;
        }

        private int GetFirstIndexOfType(string injectionType)
        {
            var injection =
                _controller.Experiment.Injections.FirstOrDefault(i => i.Type == injectionType);

            // IndexOf finds the first position of that same object, which matches the
            // FirstOrDefault hit.
            return injection == null
                ? -1
                : _controller.Experiment.Injections.IndexOf(injection);
        }

        /// <summary>
        /// The group is taken from the injection at the given index in the experiment list. An
        /// experiment that is not an IAcqXExperiment, a missing dictionary or an unknown GroupId
        /// all end in a logged ArgumentException.
        /// </summary>
        private AcqXProcessingParameters GetGroupProcessingParameters(int injectionIndex)
        {
            var groupId = _controller.Experiment.Injections[injectionIndex].GroupId;
            var experiment = _controller.Experiment as IAcqXExperiment;

            if (experiment?.GroupParametersDictionary != null &&
                experiment.GroupParametersDictionary.ContainsKey(groupId))
            {
                return experiment.GroupParametersDictionary[groupId].ProcessingParameters;
            }

            var errorMessage = "GetGroupProcessingParameters: group parameters not found";
            _logger?.LogError(errorMessage);
            throw new ArgumentException(errorMessage);
        }

        private void LogAndThrowArgumentException(string errorMessage)
        {
            _logger?.LogError(errorMessage);
            throw new ArgumentException(errorMessage);
        }

        /// <summary>
        /// The group parameters come from the context's CurrentInjection, while the raw file name
        /// comes from the injection argument. The two sources must refer to the same injection.
        /// </summary>
        public ProcessingParameters DetermineProcessingParameters(Injection injection, WorkflowContextBase context,
             string messagePrefix)
        {
            var experimentWorkflowContext = CheckAndCast(context, injection, messagePrefix);
            var acqxParms = GetGroupProcessingParameters(experimentWorkflowContext.CurrentInjection);
            return new ProcessingParameters
            {
                 RawFileNames = new[] { injection.RawFileNameWithExtension },
                 ExclusionListIntensityThreshold = acqxParms.ExclusionListIntensityThreshold,
                 InclusionListIntensityThreshold = acqxParms.InclusionListIntensityThreshold,
                 MzTolerance = acqxParms.MzTolerance,
                 AutomaticallyAddIsotopes = acqxParms.AutomaticallyAddIsotopes,
                 SelectPycoTemplate = acqxParms.SelectPycoTemplate
            };
        }
        /// <summary>
        /// CurrentInjection is zero-based, so with InjectionCount 5 only index 4 counts as last.
        /// </summary>
        public bool IsLastInjection(Injection injection, WorkflowContextBase context)
        {
            var experimentWorkflowContext = CheckAndCast(context, injection, "IsLastInjection");
            return  experimentWorkflowContext.CurrentInjection + 1 == experimentWorkflowContext.InjectionCount;
        }
    }
}
