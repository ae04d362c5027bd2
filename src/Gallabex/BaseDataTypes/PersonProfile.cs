using System.Collections.Generic;

namespace Gallabex.BaseDataTypes
{
    /// <summary>
    /// The person a record was captured of, with the answers given about them. Unanswered values
    /// are null.
    /// </summary>
    public sealed class PersonProfile
    {
        private PersonIdentity identity;
        private Gender gender;
        private int? age;
        private double? height;
        private double? weight;
        private Language? language;
        private Language[] languages = new Language[0];
        private DominantSide dominantSide;
        private bool? hasFalls;
        private DiscomfortArea[] measurements = new DiscomfortArea[0];

        public PersonIdentity GetIdentity()
        {
            return identity;
        }

        public void SetIdentity(PersonIdentity value)
        {
            identity = value;
        }

        public Gender GetGender()
        {
            return gender;
        }

        public void SetGender(Gender value)
        {
            gender = value;
        }

        public int? GetAge()
        {
            return age;
        }

        public void SetAge(int? value)
        {
            age = value;
        }

        public double? GetHeight()
        {
            return height;
        }

        public void SetHeight(double? value)
        {
            height = value;
        }

        /// <summary>
        /// The weight in kilograms.
        /// </summary>
        public double? GetWeight()
        {
            return weight;
        }

        public void SetWeight(double? value)
        {
            weight = value;
        }

        public Language? GetLanguage()
        {
            return language;
        }

        public void SetLanguage(Language? value)
        {
            language = value;
        }

        public IEnumerable<Language> GetLanguages()
        {
            return languages;
        }

        public void SetLanguages(Language[] value)
        {
            languages = value;
        }

        public DominantSide GetDominantSide()
        {
            return dominantSide;
        }

        public void SetDominantSide(DominantSide value)
        {
            dominantSide = value;
        }

        /// <summary>
        /// Whether the person has had falls.
        /// </summary>
        public bool? GetHasFalls()
        {
            return hasFalls;
        }

        public void SetHasFalls(bool? value)
        {
            hasFalls = value;
        }

        /// <summary>
        /// The body areas where the person has discomfort; empty when there are none.
        /// </summary>
        public IReadOnlyCollection<DiscomfortArea> GetMeasurements()
        {
            return measurements;
        }

        public void SetMeasurements(DiscomfortArea[] value)
        {
            measurements = value;
        }
    }
}
