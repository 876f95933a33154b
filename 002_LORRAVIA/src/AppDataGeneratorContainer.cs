/*
 * Holds one shared IGenerateAppData behind a lazily created single instance. AppDataGenerator
 * stays null until SetupGenerator is called, and each later call replaces the earlier generator.
 */
using LORRAVIA.Globals;
using System.Diagnostics.CodeAnalysis;

namespace LORRAVIA {
    public class AppDataGeneratorContainer {
        private static AppDataGeneratorContainer _instance = null;
        public static AppDataGeneratorContainer Instance {
            get {
                if (_instance == null)
                    _instance = new AppDataGeneratorContainer();
                return _instance;
            }
        }
        public IGenerateAppData AppDataGenerator { get; private set; }
        public void SetupGenerator(IGenerateAppData generator) {
            AppDataGenerator = generator;
        }
    }
}
