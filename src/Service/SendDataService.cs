/*
 * Writes a Revit document's elements to JSON files, one set per phase. SendModelProperties records
 * parameter values for each element type, for its instances and for the project information.
 * SendModelHierachy builds a Model → category → family → type → instance tree. Both methods
 * collect elements through CollectorService, group them by category and skip excluded categories.
 * For each phase they then fill a new view model, write it with JsonService and return one
 * LocalFile per phase. The constructor caches the document, its units and the special-category ids
 * that both methods use as a fallback.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using LAYER.DataContracts.Revit;
using LAYER.ViewModels;
using LAYER.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Element = Autodesk.Revit.DB.Element;
using Room = Autodesk.Revit.DB.Architecture.Room;

namespace LAYER.Service
{
    public class SendDataService
    {
        #region Props
        private Document _doc { get; set; }
        /// <summary>
        /// Document units used by UnitFormatUtils.Format when numeric parameters are turned into
        /// display strings.
        /// </summary>
        private Units _docUnits { get; set; }
        private IList<ForgeTypeId> _builtInGroups { get; set; }
        /// <summary>
        /// Phase statuses that count as present in a phase; any other status, such as Demolished,
        /// is dropped by the checks that use this set.
        /// </summary>
        private readonly HashSet<ElementOnPhaseStatus> _validPhaseStatus = new HashSet<ElementOnPhaseStatus>
        {
            ElementOnPhaseStatus.Future,
            ElementOnPhaseStatus.New,
            ElementOnPhaseStatus.Existing
        };
        /// <summary>
        /// Integer ids of the special categories that exist in this document; a category in this
        /// list whose elements produce no element types is listed element by element instead.
        /// </summary>
        private readonly List<int> _specialCategoryIds;
        private readonly List<BuiltInCategory> _validSpecialCategories = new List<BuiltInCategory>
        {
            BuiltInCategory.OST_Fascia,
            BuiltInCategory.OST_Topography,
            BuiltInCategory.OST_Rooms
        };
        #endregion

        /// <summary>
        /// Reads units and category ids once here, so every later call works against the same
        /// document state.
        /// </summary>
        public SendDataService(Document doc)
        {
            _doc = doc;
            _docUnits = _doc.GetUnits();
            _builtInGroups = ParameterUtils.GetAllBuiltInGroups();
            // Category.GetCategory returns null for categories absent from the document; those
            // are left out.
            _specialCategoryIds = _validSpecialCategories
                .Select(x => Category.GetCategory(_doc, x))
                .Where(x => x != null)
                .Select(x => x.Id.IntegerValue)
                .ToList();
        }

        #region Methods
        /// <summary>
        /// Maps each built-in category to its integer id in this document.
        /// </summary>
        private List<int> GetCategoryIds(List<BuiltInCategory> builtInCategories)
        {
            return builtInCategories.Select(x => Category.GetCategory(_doc, x).Id.IntegerValue).ToList();
        }

        /// <summary>
        /// For a curtain wall only, returns one leaf object (null children) per dependent family
        /// instance that passes the filter, named "FamilyName [id]"; any other element or type
        /// yields an empty list.
        /// </summary>
        private List<LAYER.ViewModels.Object> GetCurtainWallInnerElements(ElementType elementType, Element element, Phase phase)
        {
            List<LAYER.ViewModels.Object> hierarchyObjects = new List<LAYER.ViewModels.Object>();
            if (elementType is WallType wallType && wallType.Kind == WallKind.Curtain && element is Wall wall)
            {
                ElementClassFilter filter = new ElementClassFilter(typeof(FamilyInstance));
                foreach (ElementId subElementId in wall.GetDependentElements(filter))
                {
                    if (_doc.GetElement(subElementId) is FamilyInstance mullion)
                    {
                        ElementOnPhaseStatus status = mullion.GetPhaseStatus(phase.Id);
                        // Drops instances not present in the phase, hidden instances, and
                        // instances with no model bounding box, which have no geometry to show.
                        if (!_validPhaseStatus.Contains(status) || mullion.Invisible || mullion.get_BoundingBox(null) == null)
                        {
                            continue;
                        }
                        FamilySymbol type = mullion.Symbol;
                        int mullionId = mullion.Id.IntegerValue;
                        hierarchyObjects.Add(new LAYER.ViewModels.Object(mullionId, null, $"{type.FamilyName} [{mullion.Id}]"));
                    }
                }
            }
            return hierarchyObjects;
        }

        /// <summary>
        /// Same filter as the curtain-wall lookup but for any family instance, returning its
        /// dependent family instances as leaf objects; other element kinds give an empty list.
        /// </summary>
        private List<LAYER.ViewModels.Object> GetSubelements(Element element, Phase phase)
        {
            List<LAYER.ViewModels.Object> hierarchyObjects = new List<LAYER.ViewModels.Object>();
            if (element is FamilyInstance fi)
            {
                var filter = new ElementClassFilter(typeof(FamilyInstance));
                foreach (ElementId subElementId in fi.GetDependentElements(filter))
                {
                    if (_doc.GetElement(subElementId) is FamilyInstance subElement)
                    {
                        ElementOnPhaseStatus status = subElement.GetPhaseStatus(phase.Id);
                        if (!_validPhaseStatus.Contains(status) || subElement.Invisible || subElement.get_BoundingBox(null) == null)
                        {
                            continue;
                        }
                        FamilySymbol type = subElement.Symbol;
                        hierarchyObjects.Add(new LAYER.ViewModels.Object(subElement.Id.IntegerValue, null, $"{type.FamilyName} [{subElement.Id}]"));
                    }
                }
            }
            return hierarchyObjects;
        }

        /// <summary>
        /// Returns each distinct element type once; for example, five walls spread over two wall
        /// types give two entries.
        /// </summary>
        private List<ElementType> GetElementTypes(IEnumerable<Element> elements)
        {
            Dictionary<ElementId, ElementType> types = new Dictionary<ElementId, ElementType>();
            foreach (Element element in elements)
            {
                ElementId elementTypeId = element.GetTypeId();
                // Repeated type ids are skipped before GetElement is called, so each type is
                // looked up once.
                if (types.ContainsKey(elementTypeId))
                {
                    continue;
                }
                else if (_doc.GetElement(elementTypeId) is ElementType elementType)
                {
                    types[elementTypeId] = elementType;
                }
            }
            return types.Values.ToList();
        }

        /// <summary>
        /// Builds group label → (parameter name → display string); if two parameters in one group
        /// share a name, the later value overwrites the earlier one.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> AggregateParameters(bool isInstance, string elementTypeName, List<Parameter> parameters)
        {
            Dictionary<string, Dictionary<string, string>> parametersByGroup = new Dictionary<string, Dictionary<string, string>>();
            foreach (var group in parameters.GroupBy(x => x.Definition.ParameterGroup))
            {
                var parametersPerGroup = new Dictionary<string, string>();
                foreach (Parameter param in group)
                {
                    string valueString = string.Empty;
                    switch (param.StorageType)
                    {
                        case StorageType.Integer:
                            // AsValueString gives the displayed text (for example for yes/no
                            // values); when it is null the raw integer is used.
                            valueString = param.AsValueString() ?? param.AsInteger().ToString();
                            break;
                        case StorageType.Double:
                            // The unit of the parameter chooses the format options, and its data
                            // type chooses how UnitFormatUtils interprets the internal double.
                            ForgeTypeId formatTypeId = param.GetUnitTypeId();
                            ForgeTypeId paramType = param.Definition.GetDataType();

                            // UseDefault is false so the settings below replace the document's own
                            // format for this unit.
                            FormatOptions formatOptions = new FormatOptions(formatTypeId)
                            {
                                UseDefault = false
                            };
                            // The first valid unit symbol is chosen so the appended symbol is not
                            // empty when one exists.
                            ForgeTypeId symbolType = formatOptions.GetValidSymbols().FirstOrDefault();
                            if (symbolType != null)
                            {
                                formatOptions.SetSymbolTypeId(symbolType);
                            }
                            formatOptions.SuppressTrailingZeros = false;
                            formatOptions.SuppressSpaces = false;
                            // Accuracy 0.001 is only set where the unit accepts it; with trailing
                            // zeros kept, a decimal value of 1.2 then shows as 1.200 before the
                            // symbol.
                            if (formatOptions.IsValidAccuracy(0.001))
                            {
                                formatOptions.Accuracy = 0.001;
                            }

                            FormatValueOptions formatValueOptions = new FormatValueOptions();
                            formatValueOptions.AppendUnitSymbol = true;
                            formatValueOptions.SetFormatOptions(formatOptions);
                            valueString = UnitFormatUtils.Format(_docUnits, paramType, param.AsDouble(), true, formatValueOptions);
                            break;
                        default:
                            // Strings, element ids and other storage types use their display text,
                            // or an empty string when there is none.
                            valueString = param.AsValueString() ?? "";
                            break;

                    }
                    parametersPerGroup[param.Definition.Name] = valueString;
                }
                // Instance records gain a "Type Name" entry in the Data group, but only when the
                // instance already has at least one parameter in that group.
                if (isInstance && group.Key == BuiltInParameterGroup.PG_DATA)
                {
                    parametersPerGroup["Type Name"] = elementTypeName;
                }
                // The outer key is the user-visible label of the parameter group, not the enum
                // name.
                parametersByGroup.Add(LabelUtils.GetLabelFor(group.Key), parametersPerGroup);
            }
            return parametersByGroup;
        }
        
        /// <summary>
        /// Per phase, for each category: one record per element type (added even if no instance
        /// exists in that phase), one per instance present in the phase, the special-category
        /// fallback, then one project-information record.
        /// </summary>
        public List<LocalFile> SendModelProperties(List<BuiltInCategory> categories)
        {
            var modelParametersFiles = new List<LocalFile>();
            // Categories whose elements never get property records.
            HashSet<BuiltInCategory> invalidCategories = new HashSet<BuiltInCategory>
            {
                BuiltInCategory.OST_RoomSeparationLines,
                BuiltInCategory.OST_IOSModelGroups
            };

            var allElements = CollectorService.GetAllValidElements(_doc, categories);
            // GroupBy is deferred, so the grouping runs again on each pass of the phase loop.
            var elementsByCategory = allElements.GroupBy(x => x.Category.Id);

            var phases = _doc.GetPhases();


            foreach (Phase phase in phases)
            {
                // A new view model for each phase keeps each file limited to that phase's records.
                LAYER.ViewModels.ModelParametersViewModel modelParametersData = new LAYER.ViewModels.ModelParametersViewModel();
                modelParametersData.data = new ModelParametersData();
                modelParametersData.data.type = "properties";
                modelParametersData.data.collection = new List<Collection>();
                foreach (var group in elementsByCategory)
                {
                    ElementId categoryId = group.Key;
                    if (!IsValidCategory(categoryId, invalidCategories)) continue;

                    int categoryIdInt = categoryId.IntegerValue;
                    var elementsInCategory = group.ToList();

                    List<ElementType> elementTypes = GetElementTypes(elementsInCategory);

                    foreach (var elementType in elementTypes)
                    {
                        List<Parameter> typeAndInstanceParameters = new List<Parameter>();

                        // Type parameters are read once per type and reused both for the type
                        // record and as the base of each instance's merged list.
                        List<Parameter> typeParameters = elementType.GetOrderedParameters().ToList();
                        AddUniqueParameters(ref typeAndInstanceParameters, typeParameters);

                        
                        // isInstance is false, so type records get no "Type Name" entry.
                        Dictionary<string, Dictionary<string, string>> paramType = AggregateParameters(false, string.Empty, typeParameters);
                        Collection objectType = new Collection(elementType.Id.IntegerValue, elementType.Name, elementType.UniqueId, paramType);
                        modelParametersData.data.collection.Add(objectType);

                        foreach (var element in CollectorService.GetInstancesOfElementType(elementType))
                        {
                            // Here status None is rejected because it is not in the set, unlike
                            // the hierarchy checks, which accept it.
                            ElementOnPhaseStatus status = element.GetPhaseStatus(phase.Id);
                            if (!_validPhaseStatus.Contains(status))
                            {
                                continue;
                            }

                            // Instance parameters are merged into a fresh copy of the type
                            // parameters, so each instance record carries both sets;
                            // AddUniqueParameters skips any parameter object already present in
                            // the list.
                            typeAndInstanceParameters = new List<Parameter>(typeParameters);
                            AddUniqueParameters(ref typeAndInstanceParameters, element.GetOrderedParameters().ToList());

                            Dictionary<string, Dictionary<string, string>> paramInstance = AggregateParameters(true, elementType.Name, typeAndInstanceParameters);
                            // Instance records are named by the type's family name plus the
                            // element id, for example "Basic Wall [123]".
                            string name = $"{elementType.FamilyName} [{element.Id}]";
                            Collection objectInstance = new Collection(element.Id.IntegerValue, name, element.UniqueId, paramInstance);
                            modelParametersData.data.collection.Add(objectInstance);
                        }
                    }

                    // Fallback for fascia, topography and rooms when the category yields no
                    // element types.
                    if (_specialCategoryIds.Contains(categoryIdInt) && elementTypes.Count == 0 && elementsInCategory.Count > 0)
                    {
                        foreach (Element element in elementsInCategory)
                        {
                            ElementOnPhaseStatus status = element.GetPhaseStatus(phase.Id);
                            // A room is kept only if its "Phase" parameter exists and equals this
                            // phase; its phase status is not checked.
                            if (element is Room room)
                            {
                                Parameter paramRoomPhase = room.LookupParameter("Phase");
                                if (paramRoomPhase == null)
                                {
                                    continue;
                                }
                                if (paramRoomPhase.AsElementId() != phase.Id)
                                {
                                    continue;
                                }
                            }
                            else if (!_validPhaseStatus.Contains(status) && status != ElementOnPhaseStatus.None)
                            {
                                continue;
                            }
                            List<Parameter> elementParameters = element.GetOrderedParameters().ToList();
                            string name = $"{element.Name} [{element.Id}]";
                            // Fallback records carry only the element's own parameters, with no
                            // "Type Name" entry.
                            Dictionary<string, Dictionary<string, string>> paramElement = AggregateParameters(false, string.Empty, elementParameters);
                            Collection objectElement = new Collection(element.Id.IntegerValue, name, element.UniqueId, paramElement);
                            modelParametersData.data.collection.Add(objectElement);
                        }
                    }
                }

                // The project information becomes a record with id 1, named "Model", the same id
                // as the hierarchy root, and its unique id is prefixed with "doc_".
                List<Parameter> modelParams = _doc.ProjectInformation.GetOrderedParameters().ToList();
                Dictionary<string, Dictionary<string, string>> valuePerGroupDocument = AggregateParameters(false, string.Empty, modelParams);
                modelParametersData.data.collection.Add(
                    new Collection(1, "Model", "doc_" + _doc.ProjectInformation.UniqueId, valuePerGroupDocument)
                );

                string fileName = $"{_doc.GetFileName()}-properties-{phase.Name}.json";
                string filePath = JsonService.WriteToFile(modelParametersData, fileName);
                modelParametersFiles.Add(new LocalFile(fileName, filePath, false));
            }
            return modelParametersFiles;
        }

        /// <summary>
        /// Produces one hierarchy file per phase; curtain panels and mullions are also excluded
        /// here because they are not listed as standalone categories.
        /// </summary>
        public List<LocalFile> SendModelHierachy(List<BuiltInCategory> categories)
        {
            var modelHierarchyFiles = new List<LocalFile>();
            HashSet<BuiltInCategory> invalidCategories = new HashSet<BuiltInCategory>
            {
                BuiltInCategory.OST_CurtainWallPanels,
                BuiltInCategory.OST_CurtainWallMullions,
                BuiltInCategory.OST_RoomSeparationLines,
                BuiltInCategory.OST_IOSModelGroups
            };

            var phases = _doc.GetPhases();

            var allElements = CollectorService.GetAllValidElements(_doc, categories);
            // Unlike the properties method, the grouping is built into a dictionary once and
            // reused for every phase.
            Dictionary<ElementId, List<Element>> elementsByCategory = allElements
                                            .GroupBy(x => x.Category.Id)
                                            .ToDictionary(group => group.Key, group => group.ToList());

            foreach (Phase phase in phases)
            {
                ModelHierarchyViewModel modelHierarchyData = InitializeHierarchyViewModel();
                // The root created by InitializeHierarchyViewModel; category nodes are appended to
                // its children.
                LAYER.ViewModels.Object rootObject = modelHierarchyData.data.objects.First();

                foreach (var categoryGroup in elementsByCategory)
                {
                    ElementId categoryId = categoryGroup.Key;
                    List<Element> elementsInCategory = categoryGroup.Value;

                    if (!IsValidCategory(categoryId, invalidCategories)) continue;

                    ProcessCategory(phase, categoryId, elementsInCategory, rootObject);
                }

                SaveHierarchyToFile(modelHierarchyData, phase, modelHierarchyFiles);
            }

            return modelHierarchyFiles;
        }

        #region Private Methods

        /// <summary>
        /// The root has id 1, matching the "Model" record in the properties file, and an empty
        /// children list that ProcessCategory fills.
        /// </summary>
        private static ModelHierarchyViewModel InitializeHierarchyViewModel()
        {
            ModelHierarchyViewModel hierarchyViewModel = new ModelHierarchyViewModel();
            hierarchyViewModel.data = new ModelHierarchyData();
            hierarchyViewModel.data.type = "objects";
            hierarchyViewModel.data.objects = new List<LAYER.ViewModels.Object>
            {
                new LAYER.ViewModels.Object(1, new List<LAYER.ViewModels.Object>(), "Model")
            };
            return hierarchyViewModel;
        }

        /// <summary>
        /// Types are grouped by family name; a family node is added only when one of its types has
        /// instances in the phase, and the category node is added only when it has children.
        /// </summary>
        private void ProcessCategory(Phase phase, ElementId categoryId, List<Element> elementsInCategory, LAYER.ViewModels.Object rootObject)
        {
            // Never null here, because IsValidCategory has already required the category to
            // resolve in this document.
            var category = Category.GetCategory(_doc, categoryId);
            var hierarchyObjects = new List<LAYER.ViewModels.Object>();

            var elementTypes = GetElementTypes(elementsInCategory);
            // Types that share a family name are merged into one family node, even system types
            // such as wall types.
            var elementTypesByFamily = elementTypes.GroupBy(type => type.FamilyName)
                                                   .ToDictionary(g => g.Key, g => g.ToList());

            foreach (var familyGroup in elementTypesByFamily)
            {
                string familyName = familyGroup.Key;
                List<ElementType> groupedElementTypes = familyGroup.Value;

                var processedInstances = ProcessElementTypes(phase, familyName, groupedElementTypes);

                if (processedInstances.Any())
                {
                    int familyId = GetFamilyId(groupedElementTypes);
                    hierarchyObjects.Add(new LAYER.ViewModels.Object(familyId, processedInstances, familyName));
                }
            }

            // The special-category fallback runs only when no family node was produced for the
            // category.
            if (IsSpecialCategory(categoryId) && !hierarchyObjects.Any())
            {
                hierarchyObjects.AddRange(ProcessSpecialCategoryInstances(phase, elementsInCategory));
            }

            if (hierarchyObjects.Any())
            {
                int categoryIdInt = categoryId.IntegerValue;
                rootObject.objects.Add(new LAYER.ViewModels.Object(categoryIdInt, hierarchyObjects, category.Name));
            }
        }

        /// <summary>
        /// Returns one type node per type that has at least one instance present in the phase and
        /// not hosted on a curtain wall.
        /// </summary>
        private List<LAYER.ViewModels.Object> ProcessElementTypes(Phase phase, string familyName, List<ElementType> elementTypes)
        {
            var familyObjects = new List<LAYER.ViewModels.Object>();

            foreach (var elementType in elementTypes)
            {
                // Phase status None passes here, so elements with that status appear in the
                // hierarchy but not in the properties file.
                var instances = CollectorService.GetInstancesOfElementType(elementType)
                    .Where(element => IsValidPhaseElement(element, phase) && !BelongsToCurtainWall(element))
                    .Select(element => CreateInstanceObject(elementType, element))
                    .Where(instance => instance != null)
                    .ToList();

                if (instances.Any())
                {
                    int typeIdInt = elementType.Id.IntegerValue;
                    familyObjects.Add(new LAYER.ViewModels.Object(typeIdInt, instances, elementType.Name));
                }
            }

            return familyObjects;
        }

        /// <summary>
        /// Rooms must match the phase through their "Phase" parameter and also pass the status
        /// check, whereas the properties fallback checks rooms by parameter only.
        /// </summary>
        private List<LAYER.ViewModels.Object> ProcessSpecialCategoryInstances(Phase phase, List<Element> elements)
        {
            var instances = new List<LAYER.ViewModels.Object>();

            foreach (var element in elements)
            {
                if (element is Room room && !IsRoomInPhase(room, phase))
                {
                    continue;
                }

                if (IsValidPhaseElement(element, phase))
                {
                    int elementIdInt = element.Id.IntegerValue;
                    instances.Add(new LAYER.ViewModels.Object(elementIdInt, null, $"{element.Name} [{element.Id}]"));
                }
            }

            return instances;
        }

        private bool IsSpecialCategory(ElementId categoryId)
        {
            return _specialCategoryIds.Contains(categoryId.IntegerValue);
        }

        /// <summary>
        /// True for family instances hosted on a wall with a curtain grid, such as panels or doors
        /// set in a curtain wall; these are left out of the hierarchy.
        /// </summary>
        private static bool BelongsToCurtainWall(Element element)
        {
            if (element is FamilyInstance fi && fi.Host is Wall w && w.CurtainGrid != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Accepts the valid statuses plus None.
        /// </summary>
        private bool IsValidPhaseElement(Element element, Phase phase)
        {
            ElementOnPhaseStatus status = element.GetPhaseStatus(phase.Id);
            return _validPhaseStatus.Contains(status) || status == ElementOnPhaseStatus.None;
        }

        /// <summary>
        /// Uses the Family id of the first FamilySymbol; system types have no Family, so the first
        /// type's own id is used, and the family node then shares its id with that type node. The
        /// list is never empty because it comes from a GroupBy group.
        /// </summary>
        private int GetFamilyId(List<ElementType> elementTypes)
        {
            return elementTypes.OfType<FamilySymbol>().FirstOrDefault()?.Family.Id.IntegerValue ?? elementTypes.First().Id.IntegerValue;
        }

        /// <summary>
        /// A room counts as in a phase only when its "Phase" parameter exists and holds that
        /// phase's id.
        /// </summary>
        private bool IsRoomInPhase(Room room, Phase phase)
        {
            Parameter roomPhaseParam = room.LookupParameter("Phase");
            return roomPhaseParam != null && roomPhaseParam.AsElementId() == phase.Id;
        }

        private void SaveHierarchyToFile(ModelHierarchyViewModel hierarchyViewModel, Phase phase, List<LocalFile> modelHierarchyFiles)
        {
            string fileName = $"{_doc.GetFileName()}-hierarchy-{phase.Name}.json";
            string filePath = JsonService.WriteToFile(hierarchyViewModel, fileName);
            modelHierarchyFiles.Add(new LocalFile(fileName, filePath, false));
        }

        #endregion

        /// <summary>
        /// The integer id is cast to BuiltInCategory, so only built-in categories (negative ids)
        /// can match the exclusion set; the category must also resolve in this document.
        /// </summary>
        private bool IsValidCategory(ElementId categoryId, IEnumerable<BuiltInCategory> invalidCategories)
        {
            return !invalidCategories.Contains((BuiltInCategory)categoryId.IntegerValue) && (Category.GetCategory(_doc, categoryId) != null);
        }

        /// <summary>
        /// Leaf node with null children, named by the type's family name and the element id.
        /// </summary>
        private LAYER.ViewModels.Object CreateInstanceObject(ElementType elementType, Element element)
        {
            var name = $"{elementType.FamilyName} [{element.Id}]";
            int elementIdInt = element.Id.IntegerValue;
            return new LAYER.ViewModels.Object(elementIdInt, null, name);
        }

        /// <summary>
        /// Appends the incoming parameters in their order after the existing ones; each check scans
        /// the whole list, and duplicates within the incoming list are added once.
        /// </summary>
        internal static void AddUniqueParameters(ref List<Parameter> typeAndInstanceParameters, List<Parameter> typeParameters)
        {
            foreach (Parameter param in typeParameters)
            {
                if (!typeAndInstanceParameters.Contains(param))
                {
                    typeAndInstanceParameters.Add(param);
                }
            }
        }


        #endregion
    }
}
