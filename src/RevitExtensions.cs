/*
 * Turns Revit documents and elements into the sync data contracts. GetElements collects the
 * instance elements of a category, and GetSyncElement builds one SyncElement per element with its
 * names, ids, phase, design option, workset and a flat parameter list. That list comes from
 * GetParamValues: the element's own ordered parameters, then room and space entries for family
 * instances, then the parameters of its type. Annotation symbols of the "Layer" family become
 * references, taking their category and name from their own parameters. The remaining helpers read
 * phases, user worksets, design options, file name and display units from the document, and no
 * state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Mechanical;
using Layer.Common.DataContracts;
using Element = Autodesk.Revit.DB.Element;
using ElementType = Autodesk.Revit.DB.ElementType;
using SyncElementType = Layer.Common.DataContracts.Enums.ElementType;

namespace LAYER
{
  public static class RevitExtensions
  {
    public static Element[] GetElements(this BuiltInCategory category, Document document, string documentId)
    {
      var orFilter = new LogicalOrFilter(new List<ElementFilter>(1)
      {
        new ElementCategoryFilter(category)
      });
      // Leaves out element types and view-specific elements such as annotations drawn in one view.
      // The one-entry LogicalOrFilter matches the same elements as its category filter alone.
      var collector = new FilteredElementCollector(document)
          .WhereElementIsNotElementType()
          .WhereElementIsViewIndependent()
          .WherePasses(orFilter);
      return collector.Select(e => e).ToArray();
    }

    public static Param[] GetParams(this Element element)
    {
      return GetParamValues(element).ToArray();
    }

    /// <summary>
    /// Returns the FamilyName of the element's type when it has a valid type id, and otherwise the
    /// element's own Name.
    /// </summary>
    public static string GetFamilyName(this Element element)
    {
      ElementId id = element?.GetTypeId() ?? ElementId.InvalidElementId;
      if (id != ElementId.InvalidElementId)
      {
        return (element.Document.GetElement(id) as ElementType).FamilyName;
      }

      return element.Name;
    }

    public static Phase[] GetPhases(this Document document)
    {
      return document.Phases.Cast<Phase>().ToArray();
    }

    public static Workset[] GetWorksets(this Document document)
    {
      return new FilteredWorksetCollector(document).OfKind(WorksetKind.UserWorkset).ToWorksets().ToArray();
    }

    public static DesignOption[] GetDesignOptions(this Document document)
    {
      return new FilteredElementCollector(document).OfClass(typeof(DesignOption)).Cast<DesignOption>().ToArray();
    }

    /// <summary>
    /// Layer elements take their "Name" parameter, matched ignoring case, and fall back to "Layer
    /// Reference" when the parameter is missing or holds no string. The family check here uses a
    /// case-sensitive ==.
    /// </summary>
    public static string GetElementName(this Element element)
    {
      if (element.GetFamilyName() == "Layer")
      {
        return element.GetOrderedParameters().FirstOrDefault((Parameter parameter) => parameter.Definition.Name.Equals("Name", StringComparison.InvariantCultureIgnoreCase))?.AsString() ?? "Layer Reference";
      }

      // Avoids repeating the name when family and type match ignoring case. Family "Door" with
      // type "door" gives "door", while family "Door" with type "Single" gives "Door - Single".
      if ((element?.Name ?? string.Empty).Equals(element?.GetFamilyName() ?? string.Empty, StringComparison.InvariantCultureIgnoreCase))
      {
        return element.Name;
      }

      return element.GetFamilyName() + " - " + element.Name;
    }

    /// <summary>
    /// Rooms read their phase from the ROOM_PHASE parameter, and every other element uses
    /// CreatedPhaseId. -1 means the room has no phase value or the id matches none of the
    /// document's phases.
    /// </summary>
    public static int GetCreatedPhaseId(this Element element)
    {
      if (element is Room)
      {
        Phase[] phases = element.Document.Phases.Cast<Phase>().ToArray();
        Parameter createdPhaseParam = element.get_Parameter(BuiltInParameter.ROOM_PHASE);
        if (createdPhaseParam?.HasValue ?? false)
        {
          // The phase is found by the element id the parameter holds.
          Phase phase = phases.FirstOrDefault((Phase f) => f.Id == createdPhaseParam.AsElementId());
          if (phase == null)
          {
            return -1;
          }

          // The 64-bit id value is narrowed to int here and at the final return.
          return (int)phase.Id.Value;
        }

        return -1;
      }

      return (int)element.CreatedPhaseId.Value;
    }

    /// <summary>
    /// Compares the element's Name exactly and case-sensitively, unlike the case-insensitive family
    /// check in GetSyncElement.
    /// </summary>
    public static bool IsLayerReference(this Element element)
    {
      if (element is AnnotationSymbol)
      {
        return element.Name == "Layer";
      }

      return false;
    }

    public static SyncElement GetSyncElement(this Element element, string modelRevitId)
    {
      ElementId id = element?.GetTypeId() ?? ElementId.InvalidElementId;
      IList<Parameter> parameters;
      // A reference needs both the AnnotationSymbol class and a family name of "Layer" in any
      // case.
      if (element is AnnotationSymbol && element.GetFamilyName().Equals("Layer", StringComparison.InvariantCultureIgnoreCase))
      {
        parameters = element.GetOrderedParameters();
        // These three parameters are already copied into CategoryId, CategoryName and ElementName,
        // so they are left out of Parameters.
        string[] filteredParamerNames = new string[3] { "CategoryId", "Category Name", "Name" };
        return new SyncElement
        {
          CategoryId = parameters.FirstOrDefault((Parameter p) => p.Definition.Name.Equals("CategoryId", StringComparison.InvariantCultureIgnoreCase)).AsString(),
          CategoryName = parameters.FirstOrDefault((Parameter p) => p.Definition.Name.Equals("Category Name", StringComparison.InvariantCultureIgnoreCase)).AsString(),
          ElementName = element.GetElementName(),
          ElementType = SyncElementType.Reference,
          TypeName = element.Name,
          TypeId = ((id == ElementId.InvalidElementId) ? null : id.ToString()),
          FamilyName = element.GetFamilyName(),
          Parameters = element.GetParams().Where((Param p) => !filteredParamerNames.Contains(p.Name)).ToArray(),
          RevitId = element.Id.ToString(),
          ModelRevitId = modelRevitId,
          CreatedPhaseId = element.GetCreatedPhaseId().ToString(),
          DesignOptionId = element?.DesignOption?.Id?.ToString(),
          WorksetId = element.WorksetId.ToString()
        };
      }

      // Any element that is not a type is labelled Element.
      SyncElementType type = ((!IsElementType(element)) ? SyncElementType.Element : SyncElementType.Type);
      // Ordinary elements take their category straight from element.Category and keep every
      // parameter GetParams returns.
      return new SyncElement
      {
        CategoryId = element.Category.Id.ToString(),
        CategoryName = element.Category.Name,
        ElementName = element.GetElementName(),
        ElementType = type,
        TypeName = element.Name,
        TypeId = ((id == ElementId.InvalidElementId) ? null : id.ToString()),
        FamilyName = element.GetFamilyName(),
        Parameters = element.GetParams(),
        RevitId = element.Id.ToString(),
        ModelRevitId = modelRevitId,
        CreatedPhaseId = element.GetCreatedPhaseId().ToString(),
        DesignOptionId = element?.DesignOption?.Id?.ToString(),
        WorksetId = element.WorksetId.ToString()
      };
    }

    public static string GetModelName(this Document document)
    {
      return document.Title;
    }

    public static string GetFileName(this Document document)
    {
      // For a workshared document with a non-empty central model path, the central file's name is
      // returned. Otherwise the name comes from the local PathName.
      ModelPath path = ((!document.IsWorkshared) ? null : document.GetWorksharingCentralModelPath());
      if (path != null && !path.Empty)
      {
        return Path.GetFileName(ModelPathUtils.ConvertModelPathToUserVisiblePath(path));
      }

      return Path.GetFileName(document.PathName);
    }

    public static string GetDisplayUnitName(this Document document)
    {
      // Any display unit other than metric or imperial falls back to its enum name.
      return document.DisplayUnitSystem switch
      {
        DisplayUnit.METRIC => "Metric", 
        DisplayUnit.IMPERIAL => "Imperial", 
        _ => document.DisplayUnitSystem.ToString(), 
      };
    }

    private static List<Param> GetParamValues(Element element)
    {
      IList<Parameter> orderedParameters = element.GetOrderedParameters();
      List<Param> paramList = new List<Param>(orderedParameters.Count);
      foreach (Parameter item in orderedParameters)
      {
        // The "Type" or "Instance" tag depends on the element itself, so every parameter in this
        // loop gets the same tag.
        AddParameter(paramList, item, IsElementType(element) ? "Type" : "Instance");
      }

      // Order matters for consumers: own parameters come first, then room and space entries, then
      // type parameters.
      AddRoomInformation(paramList, element);
      AddTypeParameters(paramList, element);
      return paramList;
    }

    private static void AddParameter(List<Param> paramList, Parameter parameter, string type)
    {
      string value = string.Empty;
      // Numbers and element ids go through AsValueString to get a formatted display string, for
      // example a length with its units or a referenced element's name. Other storage types use
      // AsString.
      if (parameter.StorageType == StorageType.Double || parameter.StorageType == StorageType.Integer || parameter.StorageType == StorageType.ElementId)
      {
        value = parameter.AsValueString();
      }
      else
      {
        value = parameter.AsString();
      }

      // An exception while the Param is built, including from LabelUtils.GetLabelForGroup, is
      // swallowed, and that parameter is simply left out of the list.
      try
      {
        paramList.Add(new Param
        {
          Id = parameter.Id.ToString(),
          Name = parameter.Definition.Name,
          Value = value,
          Type = type,
          Discipline = "",
          ParameterGroup = LabelUtils.GetLabelForGroup(parameter.Definition.GetGroupTypeId()),
          ParameterType = "",
          StorageType = parameter.StorageType.ToString()
        });
      }
      catch
      {
      }
    }

    private static void AddRoomInformation(List<Param> paramList, Element element)
    {
      // Room and space entries only apply to family instances, and other elements add nothing.
      if (!(element is FamilyInstance instance))
      {
        return;
      }

      Room fromRoom = null;
      Room toRoom = null;
      Room room = null;
      Space space = null;
      // Each phase where the instance is New or Existing overwrites all four values, so the last
      // such phase in document order wins, even when it gives null. With phases "Existing" and
      // "New Construction", an instance existing in both gets the rooms of "New Construction".
      foreach (Phase phase in element.Document.Phases)
      {
        if (((Element)instance).GetPhaseStatus(phase.Id) is ElementOnPhaseStatus.New or ElementOnPhaseStatus.Existing)
        {
          fromRoom = instance.get_FromRoom(phase);
          toRoom = instance.get_ToRoom(phase);
          room = instance.get_Room(phase);
          space = instance.get_Space(phase);
        }
      }

      if (fromRoom != null)
      {
        // These entries use the room's UniqueId as Id instead of a parameter id. Unlike the other
        // three, this one sets no ParameterGroup.
        paramList.Add(new Param
        {
          Id = ((Element)fromRoom).UniqueId.ToString(),
          Name = "From Room",
          Value = ((Element)fromRoom).Name,
          Type = "Instance",
          ParameterType = "Element",
          StorageType = "String"
        });
      }

      if (toRoom != null)
      {
        paramList.Add(new Param
        {
          Id = ((Element)toRoom).UniqueId.ToString(),
          Name = "To Room",
          Value = ((Element)toRoom).Name,
          Type = "Instance",
          ParameterType = "Element",
          StorageType = "String",
          ParameterGroup = "Other"
        });
      }

      if (room != null)
      {
        paramList.Add(new Param
        {
          Id = ((Element)room).UniqueId.ToString(),
          Name = "Room",
          Value = ((Element)room).Name,
          Type = "Instance",
          ParameterType = "Element",
          StorageType = "String",
          ParameterGroup = "Other"
        });
      }

      if (space != null)
      {
        paramList.Add(new Param
        {
          Id = ((Element)space).UniqueId.ToString(),
          Name = "Space",
          Value = ((Element)space).Name,
          Type = "Instance",
          ParameterType = "Element",
          StorageType = "String",
          ParameterGroup = "Other"
        });
      }
    }

    /// <summary>
    /// Elements without a valid type id add no type parameters.
    /// </summary>
    private static void AddTypeParameters(List<Param> paramList, Element element)
    {
      ElementId id = element?.GetTypeId() ?? ElementId.InvalidElementId;
      if (id == ElementId.InvalidElementId)
      {
        return;
      }

      ElementType elementType = element.Document.GetElement(id) as ElementType;
      foreach (Parameter item in ((Element)elementType).GetOrderedParameters())
      {
        // elementType is an ElementType, so when it is found the tag here is "Type".
        AddParameter(paramList, item, IsElementType(elementType) ? "Type" : "Instance");
      }
    }

    /// <summary>
    /// Checks the runtime type, so subclasses of ElementType such as FamilySymbol also count as
    /// types.
    /// </summary>
    public static bool IsElementType(Element element)
    {
      return typeof(ElementType).IsAssignableFrom(element.GetType());
    }
  }
}
