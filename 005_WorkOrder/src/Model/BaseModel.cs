// the model base now lives in jalneRo (001_jalneRo/src/BaseModel.cs); WorkOrder.Library's models name it unqualified
global using BaseModel = jalneRo.BaseModel;
