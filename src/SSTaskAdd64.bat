schtasks.exe /Create /F /TN "QuavilorSecurity" /SC ONLOGON /RL HIGHEST /TR "\"%~dp0QuavilorSecurity.exe\""
