/*
 * Exercise item whose extra text joins the height-loss resource label, a string table entry and
 * the session data source's height-loss value.
 */
namespace App.Views
{
	sealed class HeightLossViewModel : ExerciseItem2
	{
		public HeightLossViewModel(AssessmentSession session, IExerciseInfo exerciseInfo) : base(session, exerciseInfo)
		{
			ExtraText = Gallabex.Feedback.Properties.Resources.HeightLoss + StringTable.Resolve(1922795957) + session.GetDataSource().GetHeightLoss();
		}
	}
}
//EoF
