// Stand-in for the contract of the Milavik Ihmp HMI host program, which loads the screen controls and
// can't be had here: only the interfaces and classes that LibraryTraca names, with no behaviour.
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace InterfacesControles
{
    public interface IPropertyControl
    {
        string Hauteur { get; }
        string Largeur { get; }
        string PosX { get; }
        string PosY { get; }
        string AlignX { get; }
        string AlignY { get; }
        string IDRow { get; }
    }
}

namespace Milavik.Collecteur
{
    public class Evolution
    {
    }
}

namespace Milavik.Ihmp.Data
{
    public class Condition
    {
    }

    public class VariableDC
    {
    }

    public interface IControlApi
    {
        IList<Condition> ListeConditions();
        IList<VariableDC> ListeVariablesDC();
        void UpdateConditions(List<Condition> passeAVrai, List<Condition> passeAFaux);
        void UpdateVariables(Dictionary<VariableDC, Milavik.Collecteur.Evolution> _VariablesDCEvol);
        bool UseUpdateConditions();
        bool UseUpdateVariables();
    }

    public interface IIhmpXml
    {
        void LoadXml(XmlNode curNode, StringWriter strWr);
    }

    public interface IControlApiOwnerCtrl
    {
        IControlApi GetControlApi();
    }
}
