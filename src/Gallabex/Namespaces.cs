// Namespaces that the files name in using directives but take no types from.

namespace Gallabex.BaseDataTypes.Kinematics
{
}

namespace Gallabex.BaseDataTypes.Dynamics
{
}

namespace Gallabex.Arms
{
}

namespace Gallabex.GameState
{
}

namespace Gallabex.IO.Xps
{
}

namespace Gallabex.Capture.BodyTracking
{
}

namespace Gallabex.AssessmentShared
{
}

namespace Gallabex.PostureStatisticsCalculation
{
}

namespace Gallabex.PostureAssessment.SupportClasses
{
}

namespace Gallabex.PostureAssessment.Evaluation.EvaluationData
{
}

namespace Gallabex.Communication.Tools
{
}

namespace Gallabex.MovementLab.Common.Twin
{
}

namespace Gallabex.MovementLab.Common.CrossCutting.Shared
{
}

namespace Gallabex.MovementLab.Common.CrossCutting.Extensions
{
}

namespace Gallabex.MovementLab.Common.CrossCutting.Common
{
}
