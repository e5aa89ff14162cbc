namespace WSJobService.Model.ADImport
{
}
