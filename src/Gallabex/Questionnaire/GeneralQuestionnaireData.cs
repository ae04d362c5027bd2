/*
 * Holds the answers given in the general questionnaire: gender, age, weight, dominant side, fall
 * history and discomfort areas. The setters store values without range checks; the age and weight
 * limits are defined in GeneralQuestionnaire.
 */
using Gallabex.BaseDataTypes;
using System;

namespace Gallabex.Questionnaire
{
    internal sealed class GeneralQuestionnaireData
    {
        private Gender gender;
        private int age;
        private float weight;
        private DominantSide dominantSide;
        private bool iHaveHadAFall;
        /// <summary>
        /// Created once and never reassigned; DiscomfortAreas always returns this same instance.
        /// </summary>
        private readonly DiscomfortAreaCollection discomfortAreas = new DiscomfortAreaCollection();


        public Gender Gender
        {
            get { return gender; }
            set { gender = value; }
        }


        public int Age
        {
            get { return age; }
            set { age = value; }
        }


        public float Weight
        {
            get { return weight; }
            set { weight = value; }
        }


        public DominantSide DominantSide
        {
            get { return dominantSide; }
            set { dominantSide = value; }
        }


        /// <summary>
        /// Derived, not stored: it is true exactly when no discomfort area is recorded, so it
        /// cannot contradict the collection.
        /// </summary>
        public Boolean IAmPainFree => discomfortAreas.Count == 0;


        public bool IHaveHadAFall
        {
            get { return iHaveHadAFall; }
            set { iHaveHadAFall = value; }
        }


        public DiscomfortAreaCollection DiscomfortAreas => discomfortAreas;
    }
}
