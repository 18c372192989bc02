schtasks.exe /Delete /F /TN "QuavilorSecurity"
