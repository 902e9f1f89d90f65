namespace BelveTor.SystemSettings.ViewModel { public class RWCCalibrations {} }
