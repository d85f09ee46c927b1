/*
 * A list of survey task items tied to the SurveyTaskList whose table name the database loads use,
 * with an in-place sort by description.
 */
using System.Collections.Generic;

namespace Aldator.Connect.JobLibrary.TemplateProcessing.CustomControlDataStructures.TaskSurveyControl
{
	public class SurveyTaskItemList : List<SurveyTaskItem>
	{
        public enum SortDirection { Ascending = 1, Descending = -1 }

		#region Fields (1)

		private SurveyTaskList m_surveyTaskList;

		#endregion Fields

		#region Properties (1)

		public SurveyTaskList SurveyTaskList
		{
			get { return m_surveyTaskList; }
			set { m_surveyTaskList = value; }
		}

		#endregion Properties

		#region Constructors (1)

		public SurveyTaskItemList(SurveyTaskList surveyList)
		{
			this.SurveyTaskList = surveyList;	
		}

        public void SortByDescription(SortDirection aSortDirection)
        {
            // The enum value 1 or -1 scales the string comparison, so Descending reverses it:
            // "Apple" against "Brick" compares negative, becomes positive, and puts "Brick" first.
            this.Sort(delegate(SurveyTaskItem x, SurveyTaskItem y)
            {
                return (int) aSortDirection * x.TaskDesc.CompareTo(y.TaskDesc);
            });
        }
    
		#endregion Constructors
	}
}
