// Namespaces that SoundTracker.xaml.cs and AppManager.xaml.cs import; nothing in them is used.
namespace GardeRel.Registry { }
namespace GardeRel.Properties { }
