// HookState is another name of the hook world's state enum (HookState.Active is eWorldState.Active, alias of Playing).
global using HookState = FHookWorld.eWorldState;
